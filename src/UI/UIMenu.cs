/*
 * Shows and hides the menu panel and forwards tutorial clicks to OnTutorial.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class UIMenu : MonoBehaviour
    {
        [SerializeField]
        private GameObject menu;
        [SerializeField]
        private Button tutorial;
        [SerializeField]
        private Button menu_close;

        public event Action OnTutorial;

        public bool IsActive { get { return menu.activeSelf; } }

        /// <summary>
        /// Listeners are added in Start, so the buttons do nothing before this object's first
        /// frame. Closing through the button plays se_close, while MenuClose_NoSE hides the panel
        /// silently.
        /// </summary>
        void Start()
        {
            tutorial.onClick.AddListener(() =>
            {
                if (OnTutorial != null) { OnTutorial(); }
            });
            menu_close.onClick.AddListener(() =>
            {
                AudioController.Play("se_close");
                MenuClose_NoSE();
            });
        }

        public void OnMenu()
        {
            menu.SetActive(true);
        }

        public void MenuClose_NoSE()
        {
            menu.SetActive(false);
        }
    }
}
