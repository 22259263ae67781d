using UnityEngine;

namespace Falcon.Weapons
{
    /// <summary>
    /// Intercept solutions for unguided projectiles: where to point a gun so that its rounds meet a
    /// moving target.
    /// </summary>
    public static class GunCalculator
    {
        /// <summary>
        /// Everything the leading solver needs about the shot. Accelerations are constant over the
        /// flight, e.g. gravity times the bullet's gravity modifier.
        /// </summary>
        public struct LaunchParams
        {
            /// <summary>
            /// Range to the target, which gives the first guess of the flight time.
            /// </summary>
            public float distance;
            /// <summary>
            /// How many times the flight time is refined against the accelerations.
            /// </summary>
            public int iterations;
            public Vector3 launcherVelocity;
            public Vector3 launchPosition;
            public Vector3 projectileAcceleration;
            public float projectileSpeed;
            public Vector3 targetAcceleration;
            public Vector3 targetPosition;
            public Vector3 targetVelocity;
        }

        /// <summary>
        /// The world point to aim at so a round leaving firePosition at muzzleVelocity, on top of
        /// the shooter's own velocity, meets a target holding its velocity. Without an intercept
        /// (a target that outruns the rounds) this is the target position itself.
        /// </summary>
        public static Vector3 ComputeGunLead(Vector3 targetPosition, Vector3 targetVelocity, Vector3 firePosition, Vector3 shooterVelocity, float muzzleVelocity)
        {
            // Rounds carry the shooter's velocity, so the target is led by its velocity relative
            // to the shooter.
            Vector3 relativeVelocity = targetVelocity - shooterVelocity;

            if (!TryGetInterceptTime(targetPosition - firePosition, relativeVelocity, muzzleVelocity, out float time))
            {
                return targetPosition;
            }

            return targetPosition + relativeVelocity * time;
        }

        /// <summary>
        /// Solves the intercept with constant accelerations on both sides. The flight time starts
        /// at distance / projectileSpeed and is refined for the given iterations, each one solving
        /// the straight-line intercept against the drift the accelerations add over the last
        /// estimate. The solution is the aim point relative to the launch position; false when the
        /// rounds cannot reach the target.
        /// </summary>
        public static bool GetTargetLeadingVelocityQuadratic(LaunchParams launchParams, out Vector3 solutionPosition)
        {
            solutionPosition = Vector3.zero;

            if (launchParams.projectileSpeed <= 0f)
            {
                return false;
            }

            Vector3 offset = launchParams.targetPosition - launchParams.launchPosition;
            Vector3 relativeVelocity = launchParams.targetVelocity - launchParams.launcherVelocity;
            // Gravity pulls the round down, so it is aimed above by the same drop.
            Vector3 relativeAcceleration = launchParams.targetAcceleration - launchParams.projectileAcceleration;

            float time = launchParams.distance / launchParams.projectileSpeed;
            int iterations = Mathf.Max(1, launchParams.iterations);

            for (int i = 0; i < iterations; i++)
            {
                Vector3 drift = relativeAcceleration * (0.5f * time * time);
                if (!TryGetInterceptTime(offset + drift, relativeVelocity, launchParams.projectileSpeed, out time))
                {
                    return false;
                }
            }

            solutionPosition = offset + relativeVelocity * time + relativeAcceleration * (0.5f * time * time);
            return true;
        }

        /// <summary>
        /// The earliest time at which a round of the given speed, fired now from the origin, can
        /// meet a point that starts at offset and moves at relativeVelocity: the smallest
        /// non-negative root of |offset + relativeVelocity t| = speed t.
        /// </summary>
        private static bool TryGetInterceptTime(Vector3 offset, Vector3 relativeVelocity, float speed, out float time)
        {
            time = 0f;

            float a = Vector3.Dot(relativeVelocity, relativeVelocity) - speed * speed;
            float b = 2f * Vector3.Dot(offset, relativeVelocity);
            float c = Vector3.Dot(offset, offset);

            if (c <= Mathf.Epsilon)
            {
                return true;
            }

            // A target as fast as the rounds leaves a linear equation, with a root only when it
            // closes in.
            if (Mathf.Abs(a) < 1e-6f)
            {
                if (b >= 0f)
                {
                    return false;
                }

                time = -c / b;
                return true;
            }

            float discriminant = b * b - 4f * a * c;
            if (discriminant < 0f)
            {
                return false;
            }

            float root = Mathf.Sqrt(discriminant);
            float first = (-b - root) / (2f * a);
            float second = (-b + root) / (2f * a);

            if (first > second)
            {
                (first, second) = (second, first);
            }

            time = first >= 0f ? first : second;
            return time >= 0f;
        }
    }
}
