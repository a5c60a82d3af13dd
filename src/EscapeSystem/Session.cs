using System.Collections.Generic;

namespace EscapeSystem
{
    /// <summary>
    /// Flags of the running stage, by key, kept in memory.
    /// </summary>
    public static class Session
    {
        static Dictionary<string, bool> flags = new Dictionary<string, bool>();

        public static bool GetBool(string key)
        {
            bool value;
            return flags.TryGetValue(key, out value) && value;
        }

        public static void SetBool(string key, bool value) { flags[key] = value; }

        public static void AllDelete() { flags.Clear(); }
    }
}
