/*
 * Stands in for the game's API (Vintagestory.API.Util and Vintagestory.API.Config): the string and
 * collection helpers, the serializer for server packets, the GUI scale and the translations that
 * the mod calls. It is not the game.
 */
using Newtonsoft.Json;

namespace Vintagestory.API.Util
{
    public static class StringUtil
    {
        public static string UcFirst(this string text) =>
            string.IsNullOrEmpty(text) ? text : char.ToUpperInvariant(text[0]) + text[1..];
    }

    public static class ListExtensions
    {
        public static void Foreach<T>(this IEnumerable<T> items, Action<T> onItem)
        {
            foreach (var item in items)
            {
                onItem(item);
            }
        }

        /// <summary>The index of the first item that matches, or -1.</summary>
        public static int IndexOf<T>(this IList<T> items, Func<T, bool> predicate)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (predicate(items[i]))
                {
                    return i;
                }
            }

            return -1;
        }
    }

    /// <summary>Packets are JSON in UTF-8 here, written and read with Newtonsoft.Json.</summary>
    public static class SerializerUtil
    {
        public static byte[] Serialize<T>(T value) => System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value));

        public static T Deserialize<T>(byte[] data) => JsonConvert.DeserializeObject<T>(System.Text.Encoding.UTF8.GetString(data));
    }
}

namespace Vintagestory.API.Config
{
    public static class RuntimeEnv
    {
        public static float GUIScale = 1f;
    }

    public static class Lang
    {
        private static readonly Dictionary<string, string> entries = new();

        /// <summary>Reads a lang file of a domain; its keys are then asked for as "domain:key".</summary>
        public static void Load(string domain, string file)
        {
            foreach (var (key, value) in JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file)))
            {
                entries[domain + ":" + key] = value;
            }
        }

        /// <summary>An unknown key answers the key itself.</summary>
        public static string Get(string key) => entries.GetValueOrDefault(key, key);
    }
}
