/*
 * Reads key=value settings from the ActData text asset in Resources on the first lookup and caches
 * them for later calls; an unknown key gives an empty string.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameExtention
{
    public static class Act
    {
        /// <summary>
        /// Settings read from Resources/ActData.txt, a key=value pair a line.
        /// </summary>
        public static class ActData
        {
            static Dictionary<string, string> data;

            public static string GetString(string key)
            {
                if (data == null)
                {
                    data = new Dictionary<string, string>();
                    foreach (string line in Resources.Load<TextAsset>("ActData").text.Split('\n'))
                    {
                        int at = line.IndexOf('=');
                        // Only the first '=' splits, so "a=b=c" maps "a" to "b=c"; lines without
                        // '=' or starting with it are skipped, and a repeated key keeps its last
                        // value.
                        if (at > 0) { data[line.Substring(0, at).Trim()] = line.Substring(at + 1).Trim(); }
                    }
                }
                string value;
                return data.TryGetValue(key, out value) ? value : string.Empty;
            }
        }
    }
}
