/*
 * FadeInit stores a duration and an action that FadeStart later runs as a CameraFade transition.
 * EventStart shows the result text and then runs each OnShow handler's coroutine one after
 * another.
 */
using System;
using System.Collections;
using GameExtention;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// The clear screen. Its OnShow handlers run in turn, each handed the screen's own callback,
    /// which shows the result.
    /// </summary>
    public class UIStageClear : MonoBehaviour
    {
        [SerializeField]
        private Text result;

        float fadetime;
        Action fadeafter;

        public event Func<Action, IEnumerator> OnShow;

        public void FadeInit(float time, Action after)
        {
            fadetime = time;
            fadeafter = after;
        }

        public void FadeStart()
        {
            CameraFade.Trans(fadetime, 0f, fadeafter);
        }

        public void EventStart()
        {
            result.gameObject.SetActive(true);
            StartCoroutine(IEventStart());
        }

        IEnumerator IEventStart()
        {
            if (OnShow == null) { yield break; }
            // GetInvocationList splits the multicast event, because invoking it directly would
            // return only the last handler's coroutine.
            foreach (Func<Action, IEnumerator> show in OnShow.GetInvocationList())
            {
                yield return StartCoroutine(show(() => result.text = "STAGE CLEAR"));
            }
        }
    }
}
