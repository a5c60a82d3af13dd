using UnityEngine;

namespace EscapeSystem
{
    /// <summary>
    /// A tool's slot in the tray. Pressed, then dragged over scene objects and let go; the drop
    /// targets are objects whose tag is not "Untagged".
    /// </summary>
    public class DragDropNingu : MonoBehaviour
    {
        bool ispress;

        public int Index { get { return transform.GetSiblingIndex(); } }

        /// <summary>
        /// Whether the tool fits the object under it; a stage sets it on each move.
        /// </summary>
        public bool IsUse { get; set; }

        public bool IsIndexCheck(UINingu.Index index)
        {
            return Index == (int)index;
        }

        UINingu Tray { get { return transform.parent.GetComponent<UINingu>(); } }

        /// <summary>
        /// The pointer goes down on the slot (the UI event system's call).
        /// </summary>
        public void OnPointerDown()
        {
            ispress = !Tray.IsLock;
            if (ispress) { Tray.Press(this); }
        }

        /// <summary>
        /// The held pointer is at a world point (the UI event system's call).
        /// </summary>
        public void OnDrag(Vector3 point)
        {
            GameObject hitobj = GetTarget(point);
            if (!ispress || hitobj == null) { return; }
            IsUse = false;
            Tray.Move(hitobj, this);
        }

        /// <summary>
        /// The pointer is let go at a world point (the UI event system's call).
        /// </summary>
        public void OnPointerUp(Vector3 point)
        {
            GameObject hitobj = GetTarget(point);
            if (ispress && hitobj != null && IsUse) { Tray.Release(hitobj, this); }
            ispress = false;
            IsUse = false;
        }

        static GameObject GetTarget(Vector3 point)
        {
            Collider2D hit = Physics2D.OverlapPoint(point);
            return hit != null && hit.gameObject.tag != "Untagged" ? hit.gameObject : null;
        }
    }
}
