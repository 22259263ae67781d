/*
 * A test component that spawns an explosion prefab at set distances ahead of its own transform and
 * shows the current distance to the main camera.
 */
using UnityEngine;

namespace Falcon.Utilities
{
    public class ExplosionTester : MonoBehaviour
    {
        public GameObject explosion1;

        public float ManualDistance = 100.0f;

        public float CameraDistance;

        private void Update()
        {
            // Refreshed every frame for inspection; this needs a camera tagged MainCamera.
            CameraDistance = Vector3.Distance(transform.position, Camera.main.transform.position);
        }

        public void ExplodeManual()
        {
            SpawnExplosion(ManualDistance);
        }

        public void Explode0()
        {
            SpawnExplosion(0.0f);
        }

        public void Explode100()
        {
            SpawnExplosion(100.0f);
        }

        public void Explode200()
        {
            SpawnExplosion(200.0f);
        }

        public void Explode500()
        {
            SpawnExplosion(500.0f);
        }

        public void Explode1000()
        {
            SpawnExplosion(1000.0f);
        }

        public void Explode2000()
        {
            SpawnExplosion(2000.0f);
        }

        public void Explode5000()
        {
            SpawnExplosion(5000.0f);
        }

        private void SpawnExplosion(float distance)
        {
            // The scatter is along world X and Z and reaches up to 5% of the distance either way.
            // At 1000 the spawn lands within ±50 on each axis; at 0 it lands exactly on the
            // transform.
            Vector3 offset = new Vector3(Random.Range(-1.0f, 1.0f) * distance * 0.05f, 0.0f, Random.Range(-1.0f, 1.0f) * distance * 0.05f);
            Vector3 spawnPosition = transform.position + offset;
            Object.Instantiate(explosion1, spawnPosition + transform.forward * distance, transform.rotation);
        }
    }
}
