using System;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// A tool-bar button on the object's Button.
    /// </summary>
    public class UIButton : MonoBehaviour
    {
        public bool IsActive
        {
            get { return gameObject.activeSelf; }
            set { gameObject.SetActive(value); }
        }

        /// <summary>
        /// Replaces the handler.
        /// </summary>
        public void SetEvent(Action action)
        {
            GetComponent<Button>().onClick.RemoveAllListeners();
            AddEvent(action);
        }

        public void AddEvent(Action action)
        {
            GetComponent<Button>().onClick.AddListener(() => action());
        }
    }
}
