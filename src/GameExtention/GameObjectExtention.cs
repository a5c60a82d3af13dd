/*
 * Treats a missing or destroyed object as inactive, otherwise reads activeSelf.
 */
using UnityEngine;

namespace GameExtention
{
    public static class GameObjectExtention
    {
        public static bool IsActive(GameObject obj)
        {
            return obj != null && obj.activeSelf;
        }
    }
}
