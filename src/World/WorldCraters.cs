/*
 * A scene-wide crater spawner that keeps one object pool per crater size and places pooled craters
 * on terrain. The pools are built in Awake from the serialized prefabs, so spawning must happen
 * after Awake. SpawnCrater takes an object from the matching pool, tilts it to the ground normal
 * when terrain lies below, then positions and enables it. ClearCraters disables every pooled
 * crater at once.
 */
using Falcon.Utilities;
using UnityEngine;

namespace Falcon.World
{
    public class WorldCraters : SingletonMonobehaviour<WorldCraters>
    {
        [SerializeField]
        private Transform smallPrefab;
        [SerializeField]
        private Transform mediumPrefab;
        [SerializeField]
        private Transform largePrefab;
        [SerializeField]
        private Transform hugePrefab;
        [SerializeField]
        private Transform aircraftPrefab;

        private ObjectPool<Transform> smallCraters;
        private ObjectPool<Transform> mediumCraters;
        private ObjectPool<Transform> largeCraters;
        private ObjectPool<Transform> hugeCraters;
        private ObjectPool<Transform> aircraftCraters;

        private void Awake()
        {
            // Pool sizes differ per kind: 175 small, 75 medium, 50 large, 50 huge and 100 aircraft
            // craters.
            smallCraters = new ObjectPool<Transform>(smallPrefab, 175, true);
            mediumCraters = new ObjectPool<Transform>(mediumPrefab, 75, true);
            largeCraters = new ObjectPool<Transform>(largePrefab, 50, true);
            hugeCraters = new ObjectPool<Transform>(hugePrefab, 50, true);
            aircraftCraters = new ObjectPool<Transform>(aircraftPrefab, 100, true);
        }

        public void ClearCraters()
        {
            smallCraters.DisableAllObjects();
            mediumCraters.DisableAllObjects();
            largeCraters.DisableAllObjects();
            hugeCraters.DisableAllObjects();
            aircraftCraters.DisableAllObjects();
        }
        
        public void SpawnCraterGroundClamped(Vector3 position, CraterSize size)
        {
            //get ground height
            Vector3 surfacePoint;
            // The probe starts 10 units above the point, so a position slightly below the surface
            // still finds it; with no hit the original position is kept.
            if (TerrainTools.GetTerrainIntersectionBelow(position + Vector3.up * 10.0f, out surfacePoint))
            {
                position = surfacePoint;
            }

            SpawnCrater(position, size);
        }

        public void SpawnCrater(Vector3 position, CraterSize size)
        {
            Transform cratersPrefab;
            // Any size not listed here falls back to the small pool.
            switch (size)
            {
                case CraterSize.Small:
                    cratersPrefab = smallCraters.GetPooledObject();
                    break;
                case CraterSize.Medium:
                    cratersPrefab = mediumCraters.GetPooledObject();
                    break;
                case CraterSize.Large:
                    cratersPrefab = largeCraters.GetPooledObject();
                    break;
                case CraterSize.Huge:
                    cratersPrefab = hugeCraters.GetPooledObject();
                    break;
                case CraterSize.Aircraft:
                    cratersPrefab = aircraftCraters.GetPooledObject();
                    break;
                default:
                    cratersPrefab = smallCraters.GetPooledObject();
                    break;
            }

            Vector3 groundNormal;
            Vector3 intersection;
            
            // Only the ground normal is used; the position is not snapped, so SpawnCrater alone
            // places the crater exactly where it is asked to.
            if (TerrainTools.GetTerrainIntersectionBelow(position + Vector3.up * 10.0f, false, out intersection, out groundNormal))
            {
                // Setting up aligns the crater's Y axis with the slope; with no terrain below, the
                // crater is reset upright.
                cratersPrefab.up = groundNormal;
            }
            else
            {
                cratersPrefab.rotation = Quaternion.identity;
            }

            cratersPrefab.position = position;
            // Activated only after its orientation and position are set.
            cratersPrefab.gameObject.SetActive(true);
        }
    }
}
