using UnityEngine;

namespace EscapeSystem
{
    /// <summary>
    /// One view: a room, whose location is its own tag, or a close-up, whose location is "アップ".
    /// </summary>
    public class BgObjGroup : MonoBehaviour
    {
        public string location;
        public string bgtag;

        public GameObject CacheGameObject { get { return gameObject; } }
    }
}
