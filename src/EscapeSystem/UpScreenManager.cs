using System;
using System.Collections;
using System.Linq;
using UnityEngine;

namespace EscapeSystem
{
    /// <summary>
    /// The up objects over the scene, one child a tag (an item, or a tool's "…(忍具)" scroll); one
    /// shows at a time. While one shows it holds the views' blocker; on closing it hands it and
    /// the close-up's close button back in the lock state.
    /// </summary>
    public class UpScreenManager : MonoBehaviour
    {
        BaseGameManager manager;

        public Action OnShow;
        public event Action OnAllClose;

        public bool IsUp { get; private set; }
        public string GetUpObjTag { get; private set; }
        /// <summary>
        /// While set, taps do not reach the up objects.
        /// </summary>
        public bool IsCollLock { get; set; }

        public void Init(BaseGameManager manager)
        {
            this.manager = manager;
            for (int i = 0; i < transform.childCount; i++) { transform.GetChild(i).gameObject.SetActive(false); }
        }

        public void Show(string upobjtag)
        {
            Show(true, upobjtag);
        }

        /// <summary>
        /// With isbghide false (a tool's scroll) the view under it stays, so the tool can be dragged onto it.
        /// </summary>
        public void Show(bool isbghide, string upobjtag)
        {
            if (GetUpObj(upobjtag) == null) { return; }
            for (int i = 0; i < transform.childCount; i++)
            {
                GameObject upobj = transform.GetChild(i).gameObject;
                upobj.SetActive(upobj.name == upobjtag);
            }
            IsUp = true;
            GetUpObjTag = upobjtag;
            manager.GetBgObj.IsColl = true;
            manager.GetToolBar.Bottombar.UpClose.IsActive = true;
            if (OnShow != null) { OnShow(); }
            if (isbghide) { manager.UpToBgUpSwitch(true); }
        }

        public void Close()
        {
            if (!IsUp) { return; }
            GetUpObj(GetUpObjTag).SetActive(false);
            IsUp = false;
            GetUpObjTag = string.Empty;
            manager.GetBgObj.IsColl = IsCollLock;
            manager.GetToolBar.Bottombar.UpClose.IsActive = false;
            if (manager.IsBgUp) { manager.GetToolBar.Bottombar.BgUpClose.IsActive = !IsCollLock; }
            manager.UpToBgUpSwitch(false);
            if (OnAllClose != null) { OnAllClose(); }
        }

        public void AllClose(bool issound)
        {
            if (issound) { AudioController.Play("se_close"); }
            Close();
        }

        /// <summary>
        /// Takes away the up objects of used items, closing the one that shows.
        /// </summary>
        public void RemoveUpObj(params string[] upobjtags)
        {
            if (IsUp && upobjtags.Contains(GetUpObjTag)) { Close(); }
            foreach (string upobjtag in upobjtags) { Destroy(GetUpObj(upobjtag)); }
        }

        public IEnumerator IDestroy()
        {
            IsUp = false;
            for (int i = transform.childCount - 1; i >= 0; i--) { Destroy(transform.GetChild(i).gameObject); }
            yield return null;
        }

        GameObject GetUpObj(string upobjtag)
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                if (transform.GetChild(i).name == upobjtag) { return transform.GetChild(i).gameObject; }
            }
            return null;
        }
    }
}
