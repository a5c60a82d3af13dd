using UnityEngine;

namespace GameExtention
{
    /// <summary>
    /// Gives the live T of the loaded scenes; when there is none, one is made on a new object.
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour, new()
    {
        public static T Instance
        {
            get
            {
                T instance = FindObjectOfType<T>();
                return instance != null ? instance : new GameObject(typeof(T).Name).AddComponent<T>();
            }
        }
    }
}
