/*
 * Keeps this object's position equal to the target's, copying it once per frame in the Unity loop
 * chosen by updateType, which defaults to the physics step; rotation and scale are not copied.
 */
using UnityEngine;

namespace Falcon.Utilities
{
    public class MatchPosition : MonoBehaviour
    {
        public Transform target;
        public UpdateType updateType = UpdateType.Fixed;

        void Update()
        {
            if (updateType == UpdateType.Update)
            {
                UpdatePosition();
            }
        }

        void FixedUpdate()
        {
            if (updateType == UpdateType.Fixed)
            {
                UpdatePosition();
            }
        }

        void LateUpdate()
        {
            if(updateType == UpdateType.Late)
            {
                UpdatePosition();
            }
        }

        void UpdatePosition()
        {
            transform.position = target.position;
        }
    }
}
