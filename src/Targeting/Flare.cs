/*
 * Simulates one launched flare. FireFlare turns on its mesh, trail and particles and sets the
 * starting velocity. FixedUpdate applies gravity and drag relative to the wind. Update animates
 * the mesh scale until TimeToLive seconds have passed, then destroys the flare. Through
 * ICountermeasure it reports itself as CountermeasureType.Flare.
 */
using Falcon.Effects;
using Falcon.Utilities;
using Falcon.World;
using UnityEngine;

namespace Falcon.Targeting
{
    public class Flare : MonoBehaviour, ICountermeasure
    {
        [SerializeField]
        private float flareSize = 0.5f;

        [Header("Visuals")]
        [SerializeField]
        private GameObject flareMesh;

        [SerializeField]
        private FalconTrail flareTrail;

        [SerializeField]
        private ParticleSystem flareSparks;

        [SerializeField]
        private ParticleSystem flareDot;


        [Header("Movement")]
        public float Mass = 1f;
        public float Gravity = 1f;
        public float Drag = 2f;


        [Header("Targeting")]
        public float TimeToLive = 15f;

        public CountermeasureType CountermeasureType => CountermeasureType.Flare;

        private float timeSinceLaunch;
        private bool isFired;
        private Vector3 velocity = Vector3.zero;
        private float seed;

        private void Awake()
        {
            // Each flare samples Perlin noise on its own random row, so flares launched together
            // flicker out of step.
            seed = Random.Range(0f, 1000f);
        }

        private void Update()
        {
            if (isFired == false)
            {
                return;
            }

            timeSinceLaunch += Time.deltaTime;

            if (timeSinceLaunch >= TimeToLive)
            {
                DestroyFlare();
            }
            else
            {
                RunFlareVisuals();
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

            // Same integration as chaff: drag pulls velocity toward the wind. With Mass 1, Drag 2
            // and 9.81 m/s² gravity, the fall settles near 4.9 m/s relative to the air.
            Vector3 dragForce = -(velocity - wind) * Drag;

            Vector3 velocityDelta = (gravityForce + dragForce) / Mass;

            velocity += velocityDelta * Time.deltaTime;

            transform.position += velocity * Time.deltaTime;
        }

        public void FireFlare(Vector3 velocity)
        {
            isFired = true;
            timeSinceLaunch = 0f;

            flareTrail.SetEmitting(true);
            flareMesh.SetActive(true);
            flareSparks.Play();
            flareDot.Play();

            this.velocity = velocity;
        }

        private void DestroyFlare()
        {
            // The trail is detached first and flagged with DestroyWhenFinished, so it is not
            // removed together with this GameObject when Destroy runs.
            flareTrail.transform.SetParent(null);
            flareTrail.SetEmitting(false);
            flareTrail.DestroyWhenFinished = true;

            Destroy(gameObject);
        }

        private void RunFlareVisuals()
        {
            var sizeModifier = Maths.Remap(0f, 0.25f, 0.25f, 1f, timeSinceLaunch);
            // The scale is flareSize times a growth factor from the time since launch and a Perlin
            // flicker rescaled from its roughly 0 to 1 output; multiplying time by 30 makes the
            // flicker change quickly.
            var flickerPerlin = Maths.Remap(0f, 1f, 0.5f, 1.2f, Mathf.PerlinNoise(seed, Time.time * 30.0f));
            
            flareMesh.transform.localScale = Vector3.one * flareSize * flickerPerlin * sizeModifier;
        }
    }
}
