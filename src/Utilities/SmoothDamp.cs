/*
 * Frame-rate independent smoothing: each call moves a fraction 1 - e^(-speed*dt) of the remaining
 * gap, so two steps of dt 0.05 at speed 5 leave e^-0.5, about 61%, just as one step of 0.1 does.
 */
using UnityEngine;

namespace Falcon.Utilities
{
    static class SmoothDamp
    {
        public static Quaternion Rotate(Quaternion from, Quaternion to, float speed, float dt)
        {
            return Quaternion.Slerp(from, to, 1.0f - Mathf.Exp(-speed * dt));
        }

        public static Vector3 Move(Vector3 from, Vector3 to, float speed, float dt)
        {
            return Vector3.Lerp(from, to, 1.0f - Mathf.Exp(-speed * dt));
        }

        public static Vector2 Move(Vector2 from, Vector2 to, float speed, float dt)
        {
            return Vector2.Lerp(from, to, 1.0f - Mathf.Exp(-speed * dt));
        }

        public static float Move(float from, float to, float speed, float dt)
        {
            return Mathf.Lerp(from, to, 1.0f - Mathf.Exp(-speed * dt));
        }
    }
}
