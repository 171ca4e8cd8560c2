using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Xamarin.Forms;

namespace trackingapp_appxam
{
    /// <summary>Static strings for Xamarin's permanent settings repository.</summary>
    public static class Settings
    {
        private static readonly string prefix = "generalsettings_";

        // default values for settings
        private static Dictionary<string, string> settingDefaults = new Dictionary<string, string>
        {
            {"backendUrl", "http://203.0.113.10:443/api/v1/"}
        };

        /// <summary>
        /// JsonSerializerSettings globally used by Newtonsoft's Json.NET serializer.
        /// </summary>
        public static JsonSerializerSettings SerializationSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };

        /// <summary>
        /// Set setting back to default.
        /// <param name="settingName">Settings parameter to reset to default.</param>
        /// <returns>Value of reset setting.</returns>
        /// </summary>
        public static string SetDefault(string settingName)
        {
            string defaultValue = settingDefaults[settingName];
            Application.Current.Properties[prefix + settingName] = defaultValue;
            return defaultValue;
        }

        /// <summary>
        /// Gets value of setting with supplied name from permanent storage.
        /// If setting does not exist in permanent storage, a default value is used.
        /// </summary>
        /// <param name="settingName">Name of the setting to retrieve.</param>
        /// <returns>Value of setting.</returns>
        public static string Get(string settingName)
        {
            string prefixedName = prefix + settingName;

            return Application.Current.Properties.ContainsKey(prefixedName)
                ? (string) Application.Current.Properties[prefixedName]
                : settingDefaults[settingName];
        }

        /// <summary>
        /// Set value of setting with supplied name in permanent storage.
        /// </summary>
        /// <param name="settingName">Name of the setting to set.</param>
        /// <param name="value">Value of the setting to set.</param>
        public static void Set(string settingName, string value)
        {
            Application.Current.Properties[prefix + settingName] = value;
        }
    }
}
