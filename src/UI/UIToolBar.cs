using System;
using UnityEngine;
using UnityEngine.UI;
using EscapeSystem;

namespace UI
{
    /// <summary>
    /// The top bar (menu, hint, place labels) and the bottom bar (back, close buttons, arrows).
    /// </summary>
    public class UIToolBar : MonoBehaviour
    {
        public UITopbar Topbar;
        public UIBottombar Bottombar;

        BaseGameManager manager;
        Action<string> bgmoves;

        public ArrowActionType GetArrowActionType { get { return ArrowActionType.None; } }

        public void Init(BaseGameManager manager)
        {
            this.manager = manager;
            Bottombar.back.SetEvent(OnBack);
        }

        public void SetBgMoveDelegate(Action<string> action)
        {
            bgmoves += action;
        }

        public void MovedLocation(string location)
        {
            Topbar.BgTagLabel = location;
            if (bgmoves != null) { bgmoves(location); }
        }

        public void SetLocation()
        {
            Topbar.BgTagLabel = manager.GetBgObj.GetBgTag;
            Topbar.BgNameLabel = manager.GetBgObj.GetLocationName;
        }

        public void SetBgUpCloseEvent(Action action)
        {
            Bottombar.BgUpClose.SetEvent(action);
        }

        public void BottombarActiveSwitch()
        {
            Bottombar.back.IsActive = !manager.IsBgUp && !manager.GetUpScreen.IsUp && !manager.IsBackHide(manager.GetBgObj.GetBgTag);
            manager.ArrowButtonSwitch();
        }

        public void IsToolBarActive(ToolBarType type, bool isactive)
        {
            if (type != ToolBarType.Bottom) { Topbar.gameObject.SetActive(isactive); }
            if (type != ToolBarType.Top) { Bottombar.gameObject.SetActive(isactive); }
        }

        /// <summary>
        /// Makes the bars' buttons (non-)interactable.
        /// </summary>
        public void IsToolBarCollActive(ToolBarType type, bool isactive)
        {
            if (type != ToolBarType.Bottom) { foreach (Button button in Topbar.GetComponentsInChildren<Button>(true)) { button.interactable = isactive; } }
            if (type != ToolBarType.Top) { foreach (Button button in Bottombar.GetComponentsInChildren<Button>(true)) { button.interactable = isactive; } }
        }

        /// <summary>
        /// Goes to the stage's previous room, wrapping over the rooms.
        /// </summary>
        void OnBack()
        {
            BgObjManager bgobj = manager.GetBgObj;
            string bgtag = bgobj.GetStageTag((bgobj.GetBgID + bgobj.GetBgCount - 1) % bgobj.GetBgCount);
            manager.BgMove(bgtag, bgtag);
        }
    }
}
