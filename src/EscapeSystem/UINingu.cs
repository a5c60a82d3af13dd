using System;
using System.Collections;
using System.Linq;
using UnityEngine;

namespace EscapeSystem
{
    /// <summary>
    /// The tools tray: a DragDropNingu slot a tool, in Index order; a held tool's slot is active.
    /// </summary>
    public class UINingu : MonoBehaviour
    {
        public enum Index { 口寄せ, 木遁, 火遁, 風遁, 水遁, 手裏剣, 忍者刀 }

        public event Action<DragDropNingu> OnPress;
        public event Action<GameObject, DragDropNingu> OnDragDropMove;
        public event Action<GameObject, DragDropNingu> OnDragDropRelease;

        public bool IsLock { get; set; }

        /// <summary>
        /// Whether the tool is held.
        /// </summary>
        public bool this[int index] { get { return GetSlot(index).gameObject.activeSelf; } }

        public void GetItems(int[] indexs)
        {
            foreach (int index in indexs) { GetSlot(index).gameObject.SetActive(true); }
        }

        /// <summary>
        /// Gives the tool and shows the stage line, then releases the lock its caller set.
        /// </summary>
        public IEnumerator IGetNingu(Index index, string calltag)
        {
            GetSlot((int)index).gameObject.SetActive(true);
            yield return BaseGameManager.Instance.TextWindowEventShow_Stage(calltag);
            BaseGameManager.Instance.EventLock(false, true);
        }

        DragDropNingu GetSlot(int index)
        {
            return GetComponentsInChildren<DragDropNingu>(true).First(slot => slot.Index == index);
        }

        internal void Press(DragDropNingu slot)
        {
            if (OnPress != null) { OnPress(slot); }
        }

        internal void Move(GameObject hitobj, DragDropNingu slot)
        {
            if (OnDragDropMove != null) { OnDragDropMove(hitobj, slot); }
        }

        internal void Release(GameObject hitobj, DragDropNingu slot)
        {
            if (OnDragDropRelease != null) { OnDragDropRelease(hitobj, slot); }
        }
    }
}
