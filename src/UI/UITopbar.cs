using UnityEngine;

namespace UI
{
    public class UITopbar : MonoBehaviour
    {
        public UIButton Home;
        public UIButton hint_button;

        public string BgTagLabel { get; set; }
        public string BgNameLabel { get; set; }
    }
}
