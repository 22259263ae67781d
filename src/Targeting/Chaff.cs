/*
 * Simulates one launched chaff cloud. FireChaff starts its particle effect and sets the starting
 * velocity. FixedUpdate then applies gravity and drag relative to the wind to the position, and
 * Update destroys the object once TimeToLive seconds have passed. Before FireChaff is called,
 * nothing moves or ages.
 */
using Falcon.World;
using UnityEngine;

namespace Falcon.Targeting
{
	public class Chaff : MonoBehaviour
	{
        [Header("Visuals")]
        [SerializeField]
        private ParticleSystem chaffParticleSystem;

        [Header("Movement")]
        public float Mass = 1f;
        public float Gravity = 1f;
        public float Drag = 2f;

        [Header("Targeting")]
        public float TimeToLive = 15f;

        private float timeSinceLaunch;
        private bool isFired;
        private Vector3 velocity = Vector3.zero;

        private void Update()
        {
            if (isFired == false)
            {
                return;
            }

            timeSinceLaunch += Time.deltaTime;

            if (timeSinceLaunch >= TimeToLive)
            {
                DestroyChaff();
            }
        }

        private void FixedUpdate()
        {
            if (isFired == false)
            {
                return;
            }

            Vector3 wind = (Environment.Instance != null) ? Environment.Instance.WindVelocityMS : Vector3.zero;

            Vector3 gravityForce = Mass * Physics.gravity * Gravity;

            // Drag opposes motion relative to the air, so chaff drifts with the wind; with Drag 2
            // and Mass 1, moving 30 m/s through still air gives 60 m/s² of deceleration.
            Vector3 dragForce = -(velocity - wind) * Drag;

            // Dividing by Mass makes the gravity acceleration independent of Mass, while the
            // effect of drag weakens as Mass grows.
            Vector3 velocityDelta = (gravityForce + dragForce) / Mass;

            velocity += velocityDelta * Time.deltaTime;

            transform.position += velocity * Time.deltaTime;
        }

        public void FireChaff(Vector3 velocity)
        {
            isFired = true;
            timeSinceLaunch = 0f;

            var main = chaffParticleSystem.main;

            var startLifetimeMinMax = main.startLifetime;

            // Particles live between 90% and 100% of TimeToLive (13.5 to 15 s at the default), so
            // the cloud fades out around the time the object is destroyed.
            startLifetimeMinMax.constantMax = TimeToLive;
            startLifetimeMinMax.constantMin = TimeToLive * 0.9f;
            startLifetimeMinMax.mode = ParticleSystemCurveMode.TwoConstants;

            main.startLifetime = startLifetimeMinMax;

            chaffParticleSystem.Play();

            this.velocity = velocity;
        }

        private void DestroyChaff()
        {
            Destroy(gameObject);
        }
    }
}
