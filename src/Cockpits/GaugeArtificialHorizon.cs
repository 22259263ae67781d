/*
 * Turns an artificial-horizon ball model toward the ownship's attitude through two angle springs,
 * adding Perlin-noise shake that grows with G. UpdateOwnshipStatus only stores the angles and G.
 * Update skips paused or zero-length frames, adds the shake to the stored angles, steps the
 * springs, and applies the result on top of the model's starting local rotation. The model is
 * either assigned or found by name under the cockpit root in Awake.
 */
using Falcon.Utilities;
using UnityEngine;

namespace Falcon.Cockpits
{
    /// <summary>
    /// The artificial horizon.
    /// </summary>
    public class GaugeArtificialHorizon : MonoBehaviour
    {
        [Header("Auto find model")]
        [SerializeField]
        private Transform cockpitRoot;

        [SerializeField]
        private string modelName = "";

        [Header("Manually assign model")]
        [SerializeField]
        private Transform model;

        [Header("Wobbly Springiness")]
        public float Damper = 2.5f;
        public float Spring = 100f;

        [Header("Axes")]
        [SerializeField]
        private Vector3 pitchAxis = Vector3.up;
        [SerializeField]
        private Vector3 rollAxis = Vector3.forward;

        [Header("G Shake")]
        public float MinimumG = 3f;
        public float MaximumG = 9f;
        public float MaxShakeAngle = 5f;
        public float ShakeFrequency = 25f;

        private Quaternion startRotation = Quaternion.identity;
        private Quaternion ballRotation = Quaternion.identity;

        private AngleSpring pitchSpring;
        private AngleSpring rollSpring;
        private Vector3 ownshipEulers = Vector3.zero;
        private float ownshipG = 1f;

        private void Awake()
        {
            if (model == null)
            {
                model = cockpitRoot.Find(modelName);
            }

            startRotation = model.localRotation;

            // Spring and Damper are read only here, so changing the public fields after Awake has
            // no effect on the springs.
            pitchSpring = new AngleSpring(Spring, Damper);
            rollSpring = new AngleSpring(Spring, Damper);
        }

        private void Update()
        {
            if (GamePause.IsPaused)
            {
                return;
            }

            float dT = Time.deltaTime;
            if (dT < Mathf.Epsilon)
            {
                return;
            }

            Vector3 shakeAngle = Perlin.NoiseVec3(0f, Time.time * ShakeFrequency);
            // With the default 3 to 9 G range, 6 G gives an influence of 0.5, so the noise is
            // scaled by 2.5 degrees. At or below 3 G there is no shake.
            float gInfluence = Mathf.InverseLerp(MinimumG, MaximumG, ownshipG);
            shakeAngle *= MaxShakeAngle * gInfluence;

            // Euler x feeds the pitch spring and Euler z feeds the roll spring. The y angle is not
            // used.
            float targetRoll = ownshipEulers.x + shakeAngle.x;
            float targetYaw = ownshipEulers.z + shakeAngle.z;

            float pitch = pitchSpring.Update(targetRoll, dT);
            float roll = rollSpring.Update(targetYaw, dT);

            Quaternion pitchOrientation = Quaternion.AngleAxis(pitch, -pitchAxis);
            Quaternion rollOrientation = Quaternion.AngleAxis(roll, -rollAxis);

            // Pitch and roll are turned about the negated configured axes, and the result is
            // applied relative to the rotation captured in Awake.
            ballRotation = rollOrientation * pitchOrientation;
            model.localRotation = startRotation * ballRotation;
        }

        /// <summary>
        /// Update the ownship instruments.
        /// </summary>
        public void UpdateOwnshipStatus(Vector3 eulerAngles, float G)
        {
            ownshipEulers = eulerAngles;
            ownshipG = G;
        }
    }
}
