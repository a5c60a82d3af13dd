using System;
using System.Collections.Generic;
using System.Linq;
using Malee;
using StageExtension;
using UnityEngine;
using UnityEngine.UI;

namespace EscapeSystem
{
    /// <summary>
    /// A lock of text dials, each cycling its own characters; a tap steps a dial, then OnCheck gets
    /// the word shown.
    /// </summary>
    public class Text3DLock : MonoBehaviour
    {
        [SerializeField, Reorderable]
        private BgObjEventList dials;

        /// <summary>
        /// Each dial's characters in turn.
        /// </summary>
        public List<string> letters = new List<string>();

        List<int> values = new List<int>();

        public event Action<string> OnCheck;

        public bool IsAnswer { get; set; }

        void Start()
        {
            for (int i = 0; i < dials.Count; i++)
            {
                values.Add(0);
                dials[i].GetComponent<Text>().text = letters[i].Substring(0, 1);
            }
        }

        public void OnDial(int index)
        {
            if (IsAnswer) { return; }
            values[index] = (values[index] + 1) % letters[index].Length;
            dials[index].GetComponent<Text>().text = letters[index].Substring(values[index], 1);
            if (OnCheck != null) { OnCheck(string.Concat(dials.Select(dial => dial.GetComponent<Text>().text))); }
        }
    }
}
