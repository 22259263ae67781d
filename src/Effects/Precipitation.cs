/*
 * Simulates precipitation as Particles separate GameObjects spawned in a cube around this
 * transform. Each frame they fall by FallVelocity plus the Environment's wind. They are wrapped on
 * every axis so that the cube, 2×BoundsSize wide, follows this transform. Initialize must run,
 * either in Awake or when called, before anything moves; calling it again replaces the old
 * instances.
 */
using Falcon.World;
using System.Collections.Generic;
using UnityEngine;

namespace Falcon.Effects
{
    public class Precipitation : MonoBehaviour
    {
        public int Particles = 200;
        public float BoundsSize = 100;
        public Vector3 FallVelocity = new Vector3(0, -2, 0);

        [SerializeField] private GameObject SnowPrefab = null;
        public bool InitializeOnAwake;

        private List<GameObject> particles = new List<GameObject>();

        void Awake()
        {
            if (InitializeOnAwake) Initialize();
        }

        // Update is called once per frame
        void Update()
        {
            Vector3 pos = transform.position;
            // With no Environment instance, the particles fall with no wind.
            Vector3 wind = Environment.Instance != null ? SingletonMonobehaviour<Environment>.Instance.WindVelocityMS : Vector3.zero;

            foreach (var particle in particles)
            {
                var particlePos = particle.transform.position;

                // Each axis below wraps by the full width, so with BoundsSize 100 around x = 0, a
                // particle at x = -101 reappears at x = 99.
                particlePos += (FallVelocity + wind) * Time.deltaTime;

                while (particlePos.x < pos.x - BoundsSize) particlePos.x += BoundsSize * 2;
                while (particlePos.x > pos.x + BoundsSize) particlePos.x -= BoundsSize * 2;

                while (particlePos.y < pos.y - BoundsSize) particlePos.y += BoundsSize * 2;
                while (particlePos.y > pos.y + BoundsSize) particlePos.y -= BoundsSize * 2;

                while (particlePos.z < pos.z - BoundsSize) particlePos.z += BoundsSize * 2;
                while (particlePos.z > pos.z + BoundsSize) particlePos.z -= BoundsSize * 2;

                particle.transform.position = particlePos;
            }
        }

        public void Initialize()
        {
            foreach (var particle in particles)
            {
                // Earlier instances are destroyed before new ones are spawned, so repeated calls
                // do not pile up objects.
                if (particle != null) Destroy(particle.gameObject);
            }
            particles.Clear();

            Vector3 pos = transform.position;

            for (int i = 0; i < Particles; i++)
            {
                var position = new Vector3(Random.Range(-BoundsSize, BoundsSize), Random.Range(-BoundsSize, BoundsSize), Random.Range(-BoundsSize, BoundsSize));
                position += pos;

                // Instances are not parented to this object, so only the wrapping keeps them near
                // it.
                GameObject instance = Instantiate(SnowPrefab, position, Quaternion.identity);
                particles.Add(instance);
            }
        }

        void OnDrawGizmosSelected()
        {
            // The cube has half-extent BoundsSize, matching the wrap limits.
            Gizmos.DrawWireCube(transform.position, Vector3.one * BoundsSize * 2);
        }
    }
}
