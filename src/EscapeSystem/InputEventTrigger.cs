using UnityEngine;

namespace EscapeSystem
{
    /// <summary>
    /// Turns the pointer into the tapped object's press and release events, by the lock rules.
    /// </summary>
    public class InputEventTrigger : MonoBehaviour
    {
        public static Vector3 BgTapPoint { get; private set; }

        BaseGameManager manager;
        BgObjEvent pressed;

        public void Init(BaseGameManager manager)
        {
            this.manager = manager;
        }

        public void InputUpdate()
        {
            if (Input.GetMouseButtonDown(0))
            {
                BgTapPoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                Collider2D hit = Physics2D.OverlapPoint(BgTapPoint);
                pressed = hit != null ? hit.GetComponent<BgObjEvent>() : null;
                if (pressed != null && IsTapTarget(pressed)) { pressed.OnPress.Invoke(); }
                else { pressed = null; }
            }
            else if (Input.GetMouseButtonUp(0) && pressed != null)
            {
                BgTapPoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                BgObjEvent released = pressed;
                pressed = null;
                released.OnRelease.Invoke();
            }
        }

        /// <summary>
        /// Up objects take taps while the up screen shows, unlocked; the views take them while it
        /// does not and they are unlocked: those of the open close-up, else those of the room.
        /// </summary>
        public bool IsTapTarget(BgObjEvent obj)
        {
            UpScreenManager upscreen = manager.GetUpScreen;
            if (obj is UpObjEvent) { return upscreen.IsUp && !upscreen.IsCollLock; }

            BgObjManager bgobj = manager.GetBgObj;
            return !upscreen.IsUp && !bgobj.IsColl && !bgobj.IsCollLock && IsInView(obj.gameObject);
        }

        /// <summary>
        /// Whether the object is in the view shown: the open close-up, else the room.
        /// </summary>
        public bool IsInView(GameObject obj)
        {
            BgObjGroup group = obj.transform.GetComponentInParent<BgObjGroup>();
            if (group == null) { return false; }
            BgObjGroup nowbgup = manager.GetBgObj.NowBgUp;
            return nowbgup != null ? group == nowbgup : group.location != "アップ";
        }
    }
}
