/*
 * Gives coroutines a new WaitForSeconds to yield for the given game seconds.
 */
using UnityEngine;

namespace EscapeSystem
{
    public static class CoroutineCommon
    {
        public static WaitForSeconds Wait(float seconds)
        {
            return new WaitForSeconds(seconds);
        }
    }
}
