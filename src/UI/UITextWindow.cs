using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// Shows the lines of (level, calltag) from Resources/Text.txt one at a time; its next button
    /// goes on, and it closes after the last.
    /// </summary>
    public class UITextWindow : MonoBehaviour
    {
        /// <summary>
        /// How long a line stays when lines go on by themselves.
        /// </summary>
        const float autotime = 2f;

        static Dictionary<string, List<string>> texts;

        [SerializeField]
        private Text line;
        [SerializeField]
        private Button next;

        List<string> lines = new List<string>();
        int index;
        int showid;

        public bool IsActive { get { return line.gameObject.activeSelf; } }

        /// <summary>
        /// While set OnShow is refused; OnEventShow still shows.
        /// </summary>
        public bool IsLock { get; set; }

        void Start()
        {
            next.onClick.AddListener(OnNext);
        }

        /// <summary>
        /// The lines of (level, calltag): rows "level TAB calltag TAB line" of Resources/Text.txt.
        /// </summary>
        public static List<string> GetLines(string level, string calltag)
        {
            if (texts == null)
            {
                texts = new Dictionary<string, List<string>>();
                foreach (string row in Resources.Load<TextAsset>("Text").text.Split('\n'))
                {
                    string[] cells = row.TrimEnd('\r').Split('\t');
                    if (cells.Length < 3) { continue; }
                    string key = cells[0] + "\t" + cells[1];
                    if (!texts.ContainsKey(key)) { texts[key] = new List<string>(); }
                    texts[key].Add(cells[2]);
                }
            }
            List<string> found;
            return texts.TryGetValue(level + "\t" + calltag, out found) ? found : new List<string>();
        }

        public Coroutine OnShow(string leveltag, string calltag)
        {
            return OnShow(leveltag, calltag, 0f);
        }

        public Coroutine OnShow(string leveltag, string calltag, bool issendbutton)
        {
            return OnShow(leveltag, calltag, issendbutton ? 0f : autotime);
        }

        /// <summary>
        /// With a waittime each line goes on by itself after it.
        /// </summary>
        public Coroutine OnShow(string leveltag, string calltag, float waittime)
        {
            return IsLock ? null : Open(leveltag, calltag, waittime);
        }

        public Coroutine OnShow(bool isauto, string leveltag, string calltag)
        {
            return OnShow(leveltag, calltag, isauto ? autotime : 0f);
        }

        public Coroutine OnEventShow(string leveltag, string calltag)
        {
            return Open(leveltag, calltag, 0f);
        }

        public void OnClose_NoSound()
        {
            line.gameObject.SetActive(false);
        }

        void OnNext()
        {
            if (++index < lines.Count) { line.text = lines[index]; }
            else
            {
                AudioController.Play("se_close");
                OnClose_NoSound();
            }
        }

        Coroutine Open(string leveltag, string calltag, float waittime)
        {
            lines = GetLines(leveltag, calltag);
            index = 0;
            showid++;
            line.text = lines.Count > 0 ? lines[0] : string.Empty;
            line.gameObject.SetActive(lines.Count > 0);
            return StartCoroutine(IShow(showid, waittime));
        }

        /// <summary>
        /// Ends when the window closes or another show replaces this one.
        /// </summary>
        IEnumerator IShow(int id, float waittime)
        {
            while (IsActive && id == showid)
            {
                if (waittime <= 0f) { yield return new WaitWhile(() => IsActive && id == showid); }
                else
                {
                    yield return new WaitForSeconds(waittime);
                    if (IsActive && id == showid) { OnNext(); }
                }
            }
        }
    }
}
