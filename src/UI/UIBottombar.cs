/*
 * Holds the bottom tool bar's buttons and switches its two arrows together.
 */
using UnityEngine;

namespace UI
{
    public class UIBottombar : MonoBehaviour
    {
        public enum ArrowType { All }

        public UIButton back;
        public UIButton UpClose;
        public UIButton BgUpClose;
        public UIButton LeftArrow;
        public UIButton RightArrow;

        /// <summary>
        /// ArrowType has only All, so the type is not read; both arrows take isactive.
        /// </summary>
        public void IsArrowActive(ArrowType type, bool isactive)
        {
            LeftArrow.IsActive = isactive;
            RightArrow.IsActive = isactive;
        }
    }
}
