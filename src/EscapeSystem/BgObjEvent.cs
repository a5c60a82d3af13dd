using UnityEngine;
using UnityEngine.Events;

namespace EscapeSystem
{
    /// <summary>
    /// One tappable scene object. InputEventTrigger raises OnPress when it is pressed, and OnRelease
    /// when the pointer is let go after that, wherever it is.
    /// </summary>
    public class BgObjEvent : MonoBehaviour
    {
        public UnityEvent OnPress = new UnityEvent();
        public UnityEvent OnRelease = new UnityEvent();

        public bool IsActive
        {
            get { return gameObject.activeSelf; }
            set { gameObject.SetActive(value); }
        }

        public bool IsRender
        {
            get { return GetComponent<SpriteRenderer>().enabled; }
            set { GetComponent<SpriteRenderer>().enabled = value; }
        }

        public bool IsColl
        {
            get { return GetComponent<Collider2D>().enabled; }
            set { GetComponent<Collider2D>().enabled = value; }
        }

        public Vector3 Position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }
    }
}
