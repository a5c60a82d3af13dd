/*
 * Init finds the tool bar, clear screen and menu among its children, inactive ones included. It
 * then initializes the tool bar and binds the close and arrow buttons to the manager.
 */
using UnityEngine;

namespace UI
{
    /// <summary>
    /// Root of the "UI" scene.
    /// </summary>
    public class UIManager : MonoBehaviour
    {
        public UIToolBar ToolBar { get; private set; }
        public UIStageClear GetStageClear { get; private set; }
        public UIMenu GetMenu { get; private set; }

        public void Init(BaseGameManager manager)
        {
            ToolBar = GetComponentInChildren<UIToolBar>(true);
            GetStageClear = GetComponentInChildren<UIStageClear>(true);
            GetMenu = GetComponentInChildren<UIMenu>(true);

            ToolBar.Init(manager);
            ToolBar.Bottombar.UpClose.SetEvent(manager.UpScreenClose);
            // The lambdas read the current room tag at each click, not the tag at Init.
            ToolBar.Bottombar.LeftArrow.SetEvent(() => manager.StageLeftMove(manager.GetBgObj.GetBgTag));
            ToolBar.Bottombar.RightArrow.SetEvent(() => manager.StageRightMove(manager.GetBgObj.GetBgTag));
        }
    }
}
