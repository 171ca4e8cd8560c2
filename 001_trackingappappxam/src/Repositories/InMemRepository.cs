/*
 * Keeps typed values in a process-local concurrent dictionary, using the same TryGet, Get and Set
 * shape as the key-value repository. It stores object references without serialization, so nothing
 * survives a restart.
 */
using System;
using System.Collections.Concurrent;

namespace trackingapp_appxam.Repositories
{
    class InMemRepository
    {
        ConcurrentDictionary<string, object> dict;

        public InMemRepository()
        {
            this.dict = new ConcurrentDictionary<string, object>();
        }

        public bool TryGet<T>(string key, out T obj)
        {
            var res = this.dict.TryGetValue(key, out var value);
            // A stored value of a different type makes this cast throw rather than return false.
            obj = res ? (T)value : default(T);
            return res;
        }

        public T Get<T>(string key)
        {
            if (!this.TryGet<T>(key, out T result))
                throw new Exception("No property with key " + key);

            return result;
        }

        public void Set<T>(string key, T obj)
        {
            this.dict[key] = obj;
        }
    }
}
