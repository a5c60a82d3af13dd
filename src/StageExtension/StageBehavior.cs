using System;
using System.Collections;
using EscapeSystem;
using GameExtention;
using UnityEngine;

namespace StageExtension
{
    /// <summary>
    /// What the ninja stages share: room-move events, arrows, close-ups, the input lines, the music
    /// and the tools' scrolls.
    /// </summary>
    public class StageBehavior : MonoBehaviour
    {
        BaseGameManager manager;

        /// <summary>
        /// Raised with the room's tag after each room move.
        /// </summary>
        public event Action<string> OnBgMoveFinish;

        public bool IsMokutonOpen { get { return manager.Ningu[(int)UINingu.Index.木遁]; } }
        public bool IsKatonFind { get { return manager.Ningu[(int)UINingu.Index.火遁]; } }

        public void Init(BaseGameManager manager)
        {
            this.manager = manager;
            manager.GetToolBar.SetBgMoveDelegate(bgtag =>
            {
                if (OnBgMoveFinish != null) { OnBgMoveFinish(bgtag); }
            });
        }

        public void ArrowButtonCheck()
        {
            manager.ArrowButtonSwitch();
        }

        public void OnBgUpShow(string bgtag)
        {
            manager.BgUp(bgtag);
        }

        public IEnumerator IInputSerif()
        {
            yield return manager.TextWindowEventShow_Common(PublicMethod.StringBuild("入力_正解_", UnityEngine.Random.Range(1, 3)));
        }

        public void BGMStop()
        {
            AudioController.Stop("bgm", 1f);
        }

        public void ScrollMove(GameObject hitobj, DragDropNingu item)
        {
            ScrollClose();
        }

        public void ScrollRelease(GameObject hitobj, DragDropNingu item)
        {
            ScrollClose();
        }

        /// <summary>
        /// The tool's scroll that its press opened closes once the tool is over a scene object.
        /// </summary>
        void ScrollClose()
        {
            UpScreenManager upscreen = manager.GetUpScreen;
            if (upscreen.IsUp && upscreen.GetUpObjTag.EndsWith("(忍具)")) { upscreen.Close(); }
        }
    }
}
