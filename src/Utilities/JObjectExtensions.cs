/*
 * Reads a typed value from a JObject, falling back to the default only when the key is absent.
 */
using Newtonsoft.Json.Linq;

namespace Falcon.Utilities
{
    public static class JObjectExtensions
    {
        public static T GetKeySafe<T>(this JObject jObject, string key, T defaultValue)
        {
            if (!jObject.ContainsKey(key))
            {
                return defaultValue;
            }

            return jObject[key].ToObject<T>();
        }
    }
}
