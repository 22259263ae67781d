/*
 * Eases the camera's rotation toward Target each frame, then places the camera at a swaying point
 * in Target's local space; it does nothing until Target is set.
 */
using Falcon.Utilities;
using UnityEngine;

namespace Falcon.Hangar
{
    public class HangarCamera : MonoBehaviour
    {
        public Transform Target;

        private void OnEnable()
        {
            this.transform.rotation = Quaternion.LookRotation(Vector3.up);
        }

        void Update()
        {
            if (Target == null)
            {
                return;
            }

            this.transform.rotation = SmoothDamp.Rotate(
                this.transform.rotation,
                Quaternion.LookRotation(
                    Target.position - this.transform.position
                ),
                7,
                Time.deltaTime
            );

            // The local offset is (sin(t/8)·15, 3, 20), so x sweeps ±15 units with one full sway
            // every 16π, about 50 seconds.
            Vector3 desiredPosition = Target.TransformPoint(Mathf.Sin(Time.time / 8f) * 15, 3, 20);
            this.transform.position = desiredPosition;
        }
    }
}
