using System.Collections;
using UnityEngine;

namespace GameExtention
{
    /// <summary>
    /// Holds pooled objects as its children.
    /// </summary>
    public class ObjectPool : Singleton<ObjectPool>
    {
        public IEnumerator IAllRemove()
        {
            for (int i = transform.childCount - 1; i >= 0; i--) { Destroy(transform.GetChild(i).gameObject); }
            yield return null;
        }
    }
}
