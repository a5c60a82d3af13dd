using System;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class UITutorial : MonoBehaviour
    {
        [SerializeField]
        private GameObject tutorial;
        [SerializeField]
        private Button tutorial_close;

        public event Action OnCloseEvent;

        void Start()
        {
            tutorial_close.onClick.AddListener(() =>
            {
                tutorial.SetActive(false);
                if (OnCloseEvent != null) { OnCloseEvent(); }
            });
        }

        public void Show()
        {
            tutorial.SetActive(true);
        }
    }
}
