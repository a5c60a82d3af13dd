// Stand-in for Unity's UI buttons and texts, UnityEvent and the scene manager: only the members the game calls.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void RemoveAllListeners() { listeners.Clear(); }
        public void Invoke() { foreach (UnityAction call in listeners.ToList()) { call(); } }
    }
}

namespace UnityEngine.UI
{
    public class Button : Behaviour
    {
        public UnityEvent onClick = new UnityEvent();
        public bool interactable = true;
    }

    public class Text : Behaviour
    {
        public string text = string.Empty;
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public class Scene
    {
        internal List<GameObject> roots = new List<GameObject>();
        public string name { get; private set; }
        internal Scene(string name) { this.name = name; }
        public GameObject[] GetRootGameObjects() { return roots.ToArray(); }
    }

    public static class SceneManager
    {
        /// <summary>The scene is built by the code registered for its name, on the next frame.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return Engine.LoadAsync(sceneName); }
        public static Scene GetSceneByName(string name) { return Engine.GetScene(name); }
        public static Scene GetActiveScene() { return Engine.ActiveScene; }
    }
}
