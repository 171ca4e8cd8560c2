/*
 * Stores typed values as JSON strings in the Xamarin.Forms application property bag. TryGet reads
 * and deserializes a value, Get throws when the key is missing, and Set serializes, stores and
 * starts a save.
 */
using System;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace trackingapp_appxam.Repositories
{
    class AppPropsKeyValueRepository : IKeyValueRepository
    {
        public bool TryGet<T>(string key, out T obj)
        {
            obj = default(T);
            if (!Application.Current.Properties.TryGetValue(key, out object val))
                return false;

            // The stored value is cast to string because Set always writes JSON text.
            obj = JsonConvert.DeserializeObject<T>((string)val);
            return true;
        }

        public T Get<T>(string key)
        {
            if (!this.TryGet<T>(key, out T result))
                throw new Exception("No property with key " + key);

            return result;
        }

        public void Set<T>(string key, T obj)
        {
            Application.Current.Properties[key] = JsonConvert.SerializeObject(obj);
            Application.Current.SavePropertiesAsync();
        }
    }
}
