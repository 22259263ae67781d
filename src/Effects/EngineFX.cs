/*
 * Drives an engine's visuals from throttle values: the nozzle glow, the flickering afterburner
 * mesh, the smoke trail, and three impact effects on terrain and water. SetThrottle and
 * SetAfterburner only store clamped targets. Update eases the afterburner toward its target and
 * refreshes the glow, mesh and smoke, while FixedUpdate raycasts from the nozzle to place or stop
 * the impact particles. Startup and Shutdown gate both loops through isRunning, and
 * InitializeWithData can replace the serialized afterburner settings at runtime.
 */
using UnityEngine;
using Falcon.Constants;
using Falcon.UniversalAircraft;
using Falcon.World;

namespace Falcon.Effects
{
    public class EngineFX : MonoBehaviour
    {
        [HeaderAttribute("Afterburner")]
        [SerializeField] private bool hasAfterburner = true;
        [SerializeField] private float burnerMinScale = 1.0f;
        [SerializeField] private float burnerMaxScale = 1.2f;
        [Tooltip("Maximum distance from origin at which the burner impact effect will play.")]
        [SerializeField] private float burnerDistance = 8f;
        [Tooltip("Maximum distance from origin at which the water impact effect will play.")]
        [SerializeField] private float waterDistance = 50f;

        [SerializeField] private FalconTrailEngine smoke;
        [SerializeField] private MeshRenderer nozzleInterior;
        [SerializeField] private Transform afterburnerMesh;

        [Header("Impact")]
        [SerializeField] private ParticleSystem groundImpactSplash;
        [SerializeField] private ParticleSystem groundImpactBurner;
        [SerializeField] private ParticleSystem waterImpact;

        /// <summary>
        /// One hit buffer is shared by every instance. Each raycast fills at most 16 entries, and
        /// its results are read before the next raycast reuses the buffer.
        /// </summary>
        private static RaycastHit[] raycastHits = new RaycastHit[16];   

        private Material nozzleMat;
        /// <summary>
        /// Stays -1 until ConfigureAfterburner resolves the property ID. SetColor is only reached
        /// once nozzleMat exists, and that is set in the same method.
        /// </summary>
        private int colorId = -1;
        private float jetThrottle;
        private float targetAfterburn;
        private float afterburnThrottle;
        private Vector3 burnerStartScale = Vector3.one;
        private const float kAfterburnerSpeed = 2f;
        private bool isRunning = true;
        private MaterialLibrary library;

        private void Awake()
        {
            library = Resources.Load<MaterialLibrary>("GameMaterials");
            if(hasAfterburner && nozzleInterior != null)
            {
                ConfigureAfterburner();
            }
        }

        private void ConfigureAfterburner()
        {
            // Reading renderer.material gives this renderer its own material copy, so glow changes
            // do not affect other engines sharing the asset.
            nozzleMat = nozzleInterior.material;
            colorId = Shader.PropertyToID("_Color");
            if(afterburnerMesh != null)
            {
                burnerStartScale = afterburnerMesh.localScale;
            }

            UpdateAfterburnerMesh(afterburnThrottle);
        }

        private void Update()
        {
            // Both loops do nothing while the game is paused with a zero time scale.
            if (Time.timeScale == 0f) return;

            if (!isRunning) return;

            if (hasAfterburner)
            {
                if (!Mathf.Approximately(targetAfterburn, afterburnThrottle))
                {
                    // Moves at kAfterburnerSpeed per second, so going from 0 to full takes 0.5 s.
                    // The glow colour follows as a grey level equal to the throttle.
                    afterburnThrottle = Mathf.MoveTowards(afterburnThrottle, targetAfterburn, kAfterburnerSpeed * Time.deltaTime);
                    Color color = new Color(afterburnThrottle, afterburnThrottle, afterburnThrottle, 1f);
                    if (nozzleMat != null) nozzleMat.SetColor(colorId, color);
                }

                // Called every frame, not only while ramping, so the random scale keeps flickering
                // at a steady throttle.
                UpdateAfterburnerMesh(afterburnThrottle);
            }

            if (smoke != null)
            {
                smoke.SetThrottles(jetThrottle, afterburnThrottle);
            }
        }

        private void FixedUpdate()
        {
            if (Time.timeScale == 0f) return;

            if (!isRunning)
            {
                return;
            }

            if (hasAfterburner)
            {
                PlayAfterburnImpactEffect();
            }

            // The exhaust splash on terrain plays when either throttle is above half.
            PlayTerrainSplashEffect(jetThrottle > 0.5f || afterburnThrottle > 0.5f);

            // Below 0.2 throttle the water effect stops; the terrain checks above have already run
            // this step.
            if (jetThrottle < 0.2f)
            {
                if (waterImpact.isEmitting) waterImpact.Stop();
                return;
            }

            // check if pointing at terrain or water
            bool effectIsPlaying = false;

            // Casts straight down up to waterDistance against water and terrain. If the chosen hit
            // is water, the spray is placed there upright; otherwise it stops.
            int hitCount = Physics.RaycastNonAlloc(transform.position, Vector3.down, raycastHits, waterDistance, LayerIDs.Water.Mask | LayerIDs.Terrain.Mask);
            RaycastHit hit = new RaycastHit();

            if (hitCount > 0)
            {
                hit = library.GetHighestPriorityHit(raycastHits, hitCount);
                effectIsPlaying = library.IsWater(hit.collider.sharedMaterial);
            }

            if (effectIsPlaying)
            {
                if (!waterImpact.isEmitting) waterImpact.Play();
                waterImpact.transform.position = hit.point;
                waterImpact.transform.up = Vector3.up;
            }
            else if (waterImpact.isEmitting)
            {
                waterImpact.Stop();
            }
        }

        public void Startup()
        {
            isRunning = true;
        }

        public void Shutdown()
        {
            isRunning = false;
            
            if(smoke != null)
            {
                smoke.SetThrottles(0f, 0f);   
            }


            if (hasAfterburner)
            {
                if (afterburnerMesh != null) afterburnerMesh.gameObject.SetActive(false);
                afterburnThrottle = 0f;
                UpdateAfterburnerMesh(0f);
            }

            // targetAfterburn is left unchanged, so after Startup the afterburner ramps back to
            // the last requested level.
            waterImpact.Stop();
            groundImpactSplash.Stop();
        }

        public void InitializeWithData(bool hasAfterburner, Transform nozzleInterior, EngineEffectProperties data)
        {
            this.hasAfterburner = hasAfterburner;
            this.burnerMaxScale = data.BurnerMaxScale;
            this.burnerMinScale = data.BurnerMinScale;

            if (nozzleInterior != null)
            {
                // Uses the first MeshRenderer under the given transform as the glowing nozzle
                // interior.
                this.nozzleInterior = nozzleInterior.GetComponentInChildren<MeshRenderer>();
                ConfigureAfterburner();
            }
        }

        private void PlayTerrainSplashEffect(bool isPlaying)
        {
            if (isPlaying)
            {
                // Casts backwards along the exhaust on the terrain layer only, up to twice
                // burnerDistance scaled by local z. With the defaults and unit scale that is 16
                // units.
                int hitCount = Physics.RaycastNonAlloc(transform.position, -transform.forward, raycastHits, burnerDistance * 2 * transform.localScale.z, LayerIDs.Terrain.Mask);
                bool effectIsPlaying = false;
                RaycastHit hit = new RaycastHit();

                if (hitCount > 0)
                {
                    hit = library.GetHighestPriorityHit(raycastHits, hitCount);
                    // Any chosen hit whose material is not the library's water material counts as
                    // ground.
                    effectIsPlaying = hit.collider.sharedMaterial != library.water;
                }

                if (effectIsPlaying)
                {
                    if (!groundImpactSplash.isEmitting) groundImpactSplash.Play();

                    groundImpactSplash.transform.position = hit.point;
                    groundImpactSplash.transform.up = hit.normal;
                }
                else if (groundImpactSplash.isEmitting)
                {
                    groundImpactSplash.Stop();
                }
            }
            else if (groundImpactSplash.isEmitting)
            {
                groundImpactSplash.Stop();
            }
        }

        private void PlayAfterburnImpactEffect()
        {
            // The burner impact needs a non-zero afterburner and uses the shorter burnerDistance
            // reach, which is 8 units at unit scale.
            if (Mathf.Approximately(afterburnThrottle, 0f))
            {
                if (groundImpactBurner.isEmitting)
                {
                    groundImpactBurner.Stop();
                }

                return;
            }

            int hitCount = Physics.RaycastNonAlloc(transform.position, -transform.forward, raycastHits, burnerDistance * transform.localScale.z, LayerIDs.Terrain.Mask);
            bool effectIsPlaying = false;
            RaycastHit hit = new RaycastHit();

            if (hitCount > 0)
            {
                hit = library.GetHighestPriorityHit(raycastHits, hitCount);
                effectIsPlaying = hit.collider.sharedMaterial != library.water;
            }

            if (effectIsPlaying)
            {
                if (!groundImpactBurner.isEmitting) groundImpactBurner.Play();

                groundImpactBurner.transform.position = hit.point;
                groundImpactBurner.transform.up = hit.normal;
            }
            else if (groundImpactBurner.isEmitting)
            {
                groundImpactBurner.Stop();
            }
        }

        public void SetThrottle(float throttle)
        {
            jetThrottle = Mathf.Clamp01(throttle);
        }

        public void SetAfterburner(float throttle)
        {
            targetAfterburn = Mathf.Clamp01(throttle);
        }

        private void UpdateAfterburnerMesh(float throttle)
        {
            if (afterburnerMesh == null) return;

            if (throttle > 0.5f)
            {
                afterburnerMesh.gameObject.SetActive(true);
                float scale = Random.Range(burnerMinScale, burnerMaxScale);
                // For example, throttle 0.8 with a scale range of 1 to 1.2 gives a size between
                // 0.8 and 0.96 times the starting scale, re-rolled on each call. At 0.5 or below
                // the mesh is hidden.
                afterburnerMesh.localScale = burnerStartScale * scale * throttle;
            }
            else
            {
                afterburnerMesh.gameObject.SetActive(false);
            }
        }
    }
}
