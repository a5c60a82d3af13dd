/*
 * Tracks a stage's views. Init collects every BgObjGroup below it and hides them all along with
 * the upframe. After that, ActiveStage shows one room and records its tag and location, Show swaps
 * close-ups, and LocationHide and IClean hide or destroy groups. Rooms are the groups whose
 * location is not "アップ", kept in child order; the bg id used by GetBgID, GetStageTag and
 * EventGroupActive is an index into that list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EscapeSystem
{
    /// <summary>
    /// The stage's views: rooms in child order (the bg id) and close-ups, and the frame under a close-up.
    /// </summary>
    public class BgObjManager : MonoBehaviour
    {
        [SerializeField]
        private BgObjEvent upframe;

        List<BgObjGroup> groups = new List<BgObjGroup>();

        public BgObjEvent GetUpFrame { get { return upframe; } }
        public string GetBgTag { get; private set; }
        public string GetLocationName { get; private set; }
        public BgObjGroup NowBgUp { get; private set; }

        /// <summary>
        /// While set, taps do not reach the views.
        /// </summary>
        public bool IsColl { get; set; }
        public bool IsCollLock { get; set; }

        /// <summary>
        /// Rebuilt on each access from groups; it is empty before Init.
        /// </summary>
        List<BgObjGroup> Rooms { get { return groups.Where(g => g.location != "アップ").ToList(); } }

        public int GetBgCount { get { return Rooms.Count; } }
        /// <summary>
        /// -1 when no room has the current tag, e.g. before any ActiveStage.
        /// </summary>
        public int GetBgID { get { return Rooms.FindIndex(g => g.bgtag == GetBgTag); } }

        public IEnumerator Init()
        {
            // includeInactive true also collects groups that are already hidden.
            groups = transform.GetComponentsInChildren<BgObjGroup>(true).ToList();
            foreach (BgObjGroup group in groups) { group.gameObject.SetActive(false); }
            if (upframe != null) { upframe.IsActive = false; }
            yield return null;
        }

        public void ActiveStage(string location, string bgtag)
        {
            // Only rooms are switched; close-ups keep their state.
            foreach (BgObjGroup room in Rooms) { room.gameObject.SetActive(room.location == location && room.bgtag == bgtag); }
            GetBgTag = bgtag;
            GetLocationName = location;
        }

        /// <summary>
        /// A bgid outside 0 to GetBgCount - 1 throws ArgumentOutOfRangeException from the List
        /// indexer.
        /// </summary>
        public string GetStageTag(int bgid) { return Rooms[bgid].bgtag; }

        public void EventGroupActive(int bgid) { ActiveStage(Rooms[bgid].location, Rooms[bgid].bgtag); }

        /// <summary>
        /// Shows that close-up and hides the others.
        /// </summary>
        public void Show(string bgtag)
        {
            NowBgUp = null;
            foreach (BgObjGroup group in groups.Where(g => g.location == "アップ"))
            {
                group.gameObject.SetActive(group.bgtag == bgtag);
                if (group.bgtag == bgtag) { NowBgUp = group; }
            }
        }

        public void LocationHide(string location)
        {
            foreach (BgObjGroup group in groups.Where(g => g.location == location)) { group.gameObject.SetActive(false); }
            if (location == "アップ") { NowBgUp = null; }
        }

        public IEnumerator IClean()
        {
            // Destroys every group, so the id lists stay empty until Init runs again.
            foreach (BgObjGroup group in groups) { Destroy(group.gameObject); }
            groups.Clear();
            NowBgUp = null;
            yield return null;
        }
    }
}
