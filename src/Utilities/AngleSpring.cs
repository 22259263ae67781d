using UnityEngine;

namespace Falcon.Utilities
{
    /// <summary>
    /// Class for smoothing angles using a damped spring
    /// </summary>
    public class AngleSpring
    {
        public float Spring = 100.0f;
        public float Damper = 5.0f;
        /// <summary>
        /// The current angle that this object has calculated
        /// </summary>
        public float Angle { get; private set; }

        /// <summary>
        /// The limits only apply when the min/max constructor was used; the default range is 0 to
        /// 90.
        /// </summary>
        private bool areAnglesClamped;
        private float minAngle;
        private float maxAngle = 90.0f;
        private float speed;
        private float oldDisplacement;

        /// <summary>
        /// Creates an instance of AngleSpring with custom values
        /// </summary>
        /// <param name="spring">Recommended values from 80 to 150</param>
        /// <param name="damper">Recommended values from 2 to 10</param>
        public AngleSpring(float spring, float damper)
        {
            this.Spring = spring;
            this.Damper = damper;
            areAnglesClamped = false;
        }

        public AngleSpring(float spring, float damper, float min, float max) : this(spring, damper)
        {
            this.minAngle = min;
            this.maxAngle = max;
            areAnglesClamped = true;
        }

        /// <summary>
        /// Starts at a given angle with no clamping.
        /// </summary>
        public AngleSpring(float spring, float damper, float angle)
        {
            Spring = spring;
            Damper = damper;
            Angle = angle;
        }

        public float Update(float targetAngle, float deltaTime)
        {
            // DeltaAngle takes the shortest path, so going from 350 to 10 moves +20 degrees rather
            // than -340.
            float displacement = Mathf.DeltaAngle(Angle, targetAngle);
            float springForce = displacement * Spring;
            // Comes from the change in displacement per step; a deltaTime of 0 divides by zero.
            float velocity = (oldDisplacement - displacement) / deltaTime;
            springForce -= velocity * Damper;
            oldDisplacement = displacement;

            speed += springForce * deltaTime;

            // Integrates with Time.deltaTime rather than the passed deltaTime, so the two only
            // agree when called once per frame.
            Angle += speed * Time.deltaTime;

            if (areAnglesClamped)
            {
                // Reaching a limit stops the spring there, so speed does not build up against it.
                if (Angle < minAngle || Angle > maxAngle)
                    speed = 0;
                Angle = Mathf.Clamp(Angle, minAngle, maxAngle);
            }

            return Angle;
        }
    }
}
