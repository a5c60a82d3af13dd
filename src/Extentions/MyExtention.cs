/*
 * Two helpers: an order-sensitive comparison of int lists, and a Transform shortcut that sets its
 * GameObject's active state.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Extentions
{
    public static class MyExtention
    {
        /// <summary>
        /// Same values in the same order.
        /// </summary>
        public static bool ListEqual(List<int> a, List<int> b)
        {
            // [1,2] and [2,1] are not equal, and a null list throws.
            return a.SequenceEqual(b);
        }

        public static void SetActive(this Transform transform, bool value)
        {
            transform.gameObject.SetActive(value);
        }
    }
}
