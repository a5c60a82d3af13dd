using System;
using System.Collections.Generic;
using Malee;
using StageExtension;
using UnityEngine;
using UnityEngine.UI;

namespace EscapeSystem
{
    /// <summary>
    /// A lock of digit dials (0 to 9); a tap on a dial steps it one, then OnCheck gets all the digits.
    /// </summary>
    public class SpriteLock : MonoBehaviour
    {
        [SerializeField, Reorderable]
        private BgObjEventList dials;

        List<int> values = new List<int>();

        public event Action<List<int>> OnCheck;

        /// <summary>
        /// Once solved the dials stop.
        /// </summary>
        public bool IsAnswer { get; set; }

        void Start()
        {
            for (int i = 0; i < dials.Count; i++)
            {
                values.Add(0);
                dials[i].GetComponent<Text>().text = "0";
            }
        }

        public void OnDial(int index)
        {
            if (IsAnswer) { return; }
            values[index] = (values[index] + 1) % 10;
            dials[index].GetComponent<Text>().text = values[index].ToString();
            if (OnCheck != null) { OnCheck(new List<int>(values)); }
        }
    }
}
