/*
 * Keeps the list of held items and one Button child per item under this object, each named by the
 * item's tag. Getting an item sets its Session flag, then adds a list entry and a slot unless that
 * tag is already held. Using an item clears the flag, drops the entry and destroys its slot. A
 * slot's click shows the tag's up object and passes the tag to the callback given to Init, so Init
 * must run before any slot is clicked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace EscapeSystem
{
    /// <summary>
    /// The item bar: a button a held item, named by its tag. Holding an item sets the Session flag
    /// of its tag; tapping it shows its up object.
    /// </summary>
    public class ItemManager : MonoBehaviour
    {
        BaseGameManager manager;
        Action<string> itemupevent;
        /// <summary>
        /// Whether new slots start clickable; IsItemColl updates it so items got later match the
        /// current state.
        /// </summary>
        bool iscoll = true;

        public List<ItemInfo> GetItems { get; private set; } = new List<ItemInfo>();

        public void Init(BaseGameManager manager, Action<string> itemupevent)
        {
            this.manager = manager;
            this.itemupevent = itemupevent;
        }

        public void ItemGet(string itemname, string tag, bool issound)
        {
            ItemGet(new ItemInfo(itemname, tag), issound);
        }

        public void ItemGet(ItemInfo item, bool issound)
        {
            if (issound) { AudioController.Play("item_get"); }
            Session.SetBool(item.tag, true);
            // A duplicate tag still plays the sound and sets the flag, but adds no second entry or
            // slot.
            if (GetItems.Exists(i => i.tag == item.tag)) { return; }
            GetItems.Add(item);

            GameObject slot = new GameObject(item.tag);
            slot.transform.parent = transform;
            Button button = slot.AddComponent<Button>();
            button.interactable = iscoll;
            button.onClick.AddListener(() =>
            {
                manager.GetUpScreen.Show(item.tag);
                itemupevent(item.tag);
            });
        }

        public void ItemUsed(params string[] tags)
        {
            foreach (string tag in tags)
            {
                Session.SetBool(tag, false);
                if (GetItems.RemoveAll(i => i.tag == tag) == 0) { continue; }
                foreach (Button slot in GetComponentsInChildren<Button>(true))
                {
                    if (slot.gameObject.name == tag) { Destroy(slot.gameObject); }
                }
            }
        }

        public void ItemTexChange(string itemname, string tag)
        {
            ItemInfo item = GetItems.Find(i => i.tag == tag);
            if (item != null) { item.itemname = itemname; }
        }

        public void IsItemColl(bool iscoll)
        {
            this.iscoll = iscoll;
            foreach (Button slot in GetComponentsInChildren<Button>(true)) { slot.interactable = iscoll; }
        }
    }
}
