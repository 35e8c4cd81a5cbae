/*
 * Process-wide string-keyed object store. Add throws on a duplicate key, and Get throws
 * KeyNotFoundException when the key is missing.
 */
using System.Collections.Generic;
using Foundation;

namespace VectorEditor.Mac.PlatformServices
{
    public static class AppResources
    {
        static Dictionary<string, object> resources;

        static AppResources() => resources = new Dictionary<string, object>();

        public static void Add(string key, object value)
        {
            resources.Add(key, value);
        }

        public static object Get(string key)
        {
            return resources[key];
        }
    }
}
