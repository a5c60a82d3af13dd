/*
 * Holds a camera's link to its up camera: the serialized upcamera is exposed through GetUpCamera
 * only after Init copies it, and IsActive toggles the object.
 */
using UnityEngine;

namespace EscapeSystem
{
    public class CameraController : MonoBehaviour
    {
        [SerializeField]
        private CameraController upcamera;

        public CameraController GetUpCamera { get; private set; }

        public bool IsActive
        {
            get { return gameObject.activeSelf; }
            set { gameObject.SetActive(value); }
        }

        public void Init()
        {
            // Until Init runs, GetUpCamera is null.
            GetUpCamera = upcamera;
        }
    }
}
