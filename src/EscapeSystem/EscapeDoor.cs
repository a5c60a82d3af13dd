/*
 * Opening the door plays the "open" state of the Animator on this object.
 */
using UnityEngine;

namespace EscapeSystem
{
    public class EscapeDoor : MonoBehaviour
    {
        public void Open(bool isfirst)
        {
            GetComponent<Animator>().Play("open");
        }
    }
}
