using UnityEngine;

namespace Falcon.Utilities
{
    public static class FlightCalculator
    {
        /// <summary>
        /// In local space, z is forward speed and x is pitch rate.
        /// </summary>
        public static float CalculatePitchG(Transform transform, Rigidbody rigidbody) //  PROTO: calculates pitch G while pulling up using only pitch input - no banking
        {
            Vector3 velocity = transform.InverseTransformDirection(rigidbody.velocity);
            Vector3 angularVelocity = transform.InverseTransformDirection(rigidbody.angularVelocity);

            if (Mathf.Abs(angularVelocity.x) < Mathf.Epsilon)
            {
                // With no pitch rate, G is just the wings-level gravity part: 1 level, 0 on the
                // side, -1 inverted.
                return transform.up.y; //  Former implementation
            }

            //turn radius R = v/w
            //centripetal acceleration a = v^2/R
            //g force due to the turn G = a/9.8
            float invTurnRadius = velocity.z / angularVelocity.x;
            // Adds the turn G to the gravity part; the sign makes a pull up read positive. Despite
            // the name, v^2 divided by this value equals v times w.
            return -(velocity.z * velocity.z / invTurnRadius) / 9.8f + transform.up.y;
        }

        // ANGULAR VELOCITY

        /// <summary>
        /// Calculates maximum angular velocity achievable at current speed before pulling more than set G limit
        /// </summary>
        /// <param name="speedMS">Forward speed in m/s</param>
        /// <param name="limitG">Maximum G reached during turn</param>
        /// <returns>Max turn rate in radians per second</returns>
        public static float CalculateGLimitedTurnRateRad(float speedMS, float limitG) //  returns in rad
        {
            // Speeds under 1 m/s count as 1, so the rate stays finite.
            if (speedMS < 1.0f) speedMS = 1.0f;
            // Rate = g times G over v: 9 G at 200 m/s gives about 0.44 rad/s.
            return 9.8f * limitG / speedMS;
        }

        /// <summary>
        /// Calculates maximum angular velocity achievable at current speed before pulling more than set G limit
        /// </summary>
        /// <param name="speedMS">Forward speed in m/s</param>
        /// <param name="limitG">Maximum G reached during turn</param>
        /// <returns>Max turn rate in degrees per second</returns>
        public static float CalculateGLimitedTurnRateDeg(float speedMS, float limitG) //  returns in degrees
        {
            return CalculateGLimitedTurnRateRad(speedMS, limitG) * Mathf.Rad2Deg;
        }
    }
}
