using UnityEngine;
using UnityEngine.SceneManagement;

namespace GameExtention
{
    /// <summary>
    /// Additive scene loading and lookups across the loaded scenes.
    /// </summary>
    public static class SceneMerge
    {
        public static AsyncOperation AddLoadSceneAsync(string scenename)
        {
            return SceneManager.LoadSceneAsync(scenename, LoadSceneMode.Additive);
        }

        /// <summary>
        /// The T on a root object of the scene, or null.
        /// </summary>
        public static T GetSceneRootObject<T>(string scenename) where T : Component
        {
            foreach (GameObject root in SceneManager.GetSceneByName(scenename).GetRootGameObjects())
            {
                T component = root.GetComponent<T>();
                if (component != null) { return component; }
            }
            return null;
        }

        /// <summary>
        /// The active scene's name after the prefix: "stage_04" gives "04".
        /// </summary>
        public static string GetActiveSceneID(string prefix)
        {
            string name = SceneManager.GetActiveScene().name;
            return name.StartsWith(prefix) ? name.Substring(prefix.Length) : name;
        }
    }
}
