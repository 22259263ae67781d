/*
 * Copies one camera's field of view onto another every frame, writing only when the two values
 * differ.
 */
using UnityEngine;

namespace Falcon.Cameras
{
    public class FOVMirror : MonoBehaviour
    {
        /// <summary>
        /// Both cameras must be assigned, because neither is null-checked.
        /// </summary>
        [SerializeField] private Camera fovSource;
        [SerializeField] private Camera ownCamera;

        // Update is called once per frame
        void Update()
        {
            if (fovSource.fieldOfView != ownCamera.fieldOfView)
            {
                ownCamera.fieldOfView = fovSource.fieldOfView;
            }
        }
    }
}
