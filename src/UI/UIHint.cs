/*
 * Fills the hint text with all "ヒント" lines of the active stage, joined by spaces, and shows it;
 * its close button hides it again.
 */
using System;
using GameExtention;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// The hint screen: the stage's "ヒント" lines.
    /// </summary>
    public class UIHint : MonoBehaviour
    {
        [SerializeField]
        private Text hint;
        [SerializeField]
        private Button hint_close;

        public event Action OnShow;
        public event Action OnClose;

        public bool IsActive { get { return hint.gameObject.activeSelf; } }

        public void Init()
        {
            hint_close.onClick.AddListener(() =>
            {
                hint.gameObject.SetActive(false);
                if (OnClose != null) { OnClose(); }
            });
        }

        public void Show()
        {
            // The stage ID comes from the active scene's name, so "stage_04" reads the rows keyed
            // "04"; if there are none, the screen still shows with empty text.
            hint.text = string.Join(" ", UITextWindow.GetLines(SceneMerge.GetActiveSceneID("stage_"), "ヒント"));
            hint.gameObject.SetActive(true);
            if (OnShow != null) { OnShow(); }
        }
    }
}
