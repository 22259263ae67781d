/*
 * Drives two throttled particle effects for a wheel, a rolling rocks effect and a braking dirt
 * cloud. Both scale with the square of the wheel's speed while it is grounded on the library's
 * grass or sand. When the wheel is airborne or on any other material, both throttles are set to
 * zero. The systems are stopped once both throttles fall below 0.01. If the wheel is gone, this
 * effect object destroys itself.
 */
using Falcon.Effects.Utilities;
using Falcon.Vehicles;
using Falcon.World;
using UnityEngine;

namespace Falcon.Effects
{
    public class GearDirtRoll : MonoBehaviour
    {
        [SerializeField] private FreeWheel wheel = null;
        [SerializeField] private MaterialLibrary materialLibrary = null;

        [SerializeField] private ParticleSystem rocksEffect = null;
        [SerializeField] private ParticleSystem dirtCloudEffect = null;

        private ThrottleableParticleSystem rollingEffect;
        private ThrottleableParticleSystem brakingEffect;

        /// <summary>
        /// ThrottleDownSpeed given to both effects.
        /// </summary>
        private const float kFalloff = 1.0f;

        private void Awake()
        {
            rollingEffect = new ThrottleableParticleSystem(rocksEffect);
            brakingEffect = new ThrottleableParticleSystem(dirtCloudEffect);

            rollingEffect.ThrottleDownSpeed = kFalloff;
            brakingEffect.ThrottleDownSpeed = kFalloff;
        }

        private void Update()
        {
            if (wheel == null)
            {
                Destroy(gameObject);
                return;
            }

            // v is the squared speed, so the thresholds below are squared values.
            float v = wheel.WheelVelocity.sqrMagnitude;

            // True only for grass or sand.
            bool isOnPavement = wheel.GroundedMaterial == materialLibrary.grass || wheel.GroundedMaterial == materialLibrary.sand;

            if (wheel.IsGrounded && isOnPavement)
            {
                rollingEffect.Play();
                brakingEffect.Play();

                // Runs from 0 at speed 5 to 1 at speed 30; for example, speed 10 gives
                // (100-25)/875, about 0.086.
                float rollThrottle = Mathf.InverseLerp(5.0f * 5.0f, 30.0f*30.0f, v);
                rollingEffect.SetThrottle(rollThrottle);

                // Runs from speed √75 (about 8.7) to √2700 (about 52), so the cloud starts later
                // than the rocks.
                float brakeThrottle = Mathf.InverseLerp(75.0f, 2700.0f, v);
                brakingEffect.SetThrottle(brakeThrottle);
            }
            else
            {
                rollingEffect.SetThrottle(0.0f);
                brakingEffect.SetThrottle(0.0f);
            }

            // Stop is called only once both effects are nearly idle, so one can keep running while
            // the other is throttled down.
            if (rollingEffect.Throttle < 0.01f && brakingEffect.Throttle < 0.01f)
            {
                brakingEffect.Stop();
                rollingEffect.Stop();
            }
        }
    }
}
