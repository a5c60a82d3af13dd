using UnityEngine;

namespace UI
{
    /// <summary>
    /// Has no members; it only adds its type to the object it sits on.
    /// </summary>
    public class UICharaSwitchButton : MonoBehaviour { }
}
