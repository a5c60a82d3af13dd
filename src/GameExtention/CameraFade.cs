/*
 * Runs screen transitions as coroutines on the single CameraFade instance. A run waits time, runs
 * the middle part, waits wait, then waits time again, with isactive set for the whole span. Trans
 * starts a run with either a plain action or a coroutine, and dropping IsFadeLock from true to
 * false starts a 0.5-second run with no middle part.
 */
using System;
using System.Collections;
using UnityEngine;

namespace GameExtention
{
    /// <summary>
    /// Screen fades: out, the middle part, then in. While one runs IsActive holds.
    /// </summary>
    public class CameraFade : Singleton<CameraFade>
    {
        bool isactive;

        public static bool IsActive
        {
            get
            {
                // Looked up directly instead of through Instance, so reading it never creates an
                // object; with none in the scenes it reads false.
                CameraFade fade = FindObjectOfType<CameraFade>();
                return fade != null && fade.isactive;
            }
        }
        public static bool IsLoadingTextShow { get; set; }

        static bool isfadelock;

        /// <summary>
        /// Holds the screen black after loading; setting it false starts the fade-in.
        /// </summary>
        public static bool IsFadeLock
        {
            get { return isfadelock; }
            set
            {
                if (isfadelock && !value) { Instance.StartCoroutine(IFade(0.5f, 0f, null)); }
                isfadelock = value;
            }
        }

        public static Coroutine Trans(float time, float wait, Action fadeevent)
        {
            return Instance.StartCoroutine(IFade(time, wait, IAction(fadeevent)));
        }

        public static Coroutine Trans(float time, string loadingtext, IEnumerator fadeevent)
        {
            return Instance.StartCoroutine(IFade(time, 0f, fadeevent));
        }

        static IEnumerator IAction(Action fadeevent)
        {
            if (fadeevent != null) { fadeevent(); }
            yield break;
        }

        static IEnumerator IFade(float time, float wait, IEnumerator fadeevent)
        {
            Instance.isactive = true;
            // Without a middle part only the single wait of time runs, for example 0.5 seconds for
            // the fade-lock release.
            if (fadeevent != null)
            {
                yield return new WaitForSeconds(time);
                yield return fadeevent;
                yield return new WaitForSeconds(wait);
            }
            yield return new WaitForSeconds(time);
            Instance.isactive = false;
        }
    }
}
