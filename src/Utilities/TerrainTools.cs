/*
 * Physics queries against the terrain layer, optionally also buildings or water: ray, sphere and
 * line-of-sight casts, intersections below a point, ground height, and the physic material under a
 * point. The non-allocating queries share one static 32-slot hit buffer, so each call overwrites
 * the last call's results and hits past 32 are dropped. Material-aware queries load a
 * MaterialLibrary from Resources on first use and let it choose among several hits. Methods with
 * out parameters return a zero point, an up normal or a null material when nothing is hit.
 */
using Falcon.Constants;
using Falcon.World;
using UnityEngine;

namespace Falcon.Utilities
{
    public static class TerrainTools
    {
        /// <summary>
        /// Shared by every non-allocating cast here; its results are only valid until the next such
        /// call.
        /// </summary>
        private static RaycastHit[] raycastHits = new RaycastHit[32];
        /// <summary>
        /// Loaded lazily, from the Resources asset named GameMaterials, by the two methods that
        /// need it.
        /// </summary>
        private static MaterialLibrary materialLibrary = null;

        //====================================================================================================================

        public static bool PerformTerrainRaycast(Vector3 position, Vector3 direction, float maxDistance, ref RaycastHit hit)
        {
            // On a miss, hit is left as the caller passed it; on a hit, it takes the first buffer
            // entry with no distance comparison.
            int num = Physics.RaycastNonAlloc(position, direction, raycastHits, maxDistance, LayerIDs.Terrain.Mask);
            if (num > 0)
            {
                hit = raycastHits[0];
            }
            return num > 0.0f;
        }

        //====================================================================================================================

        public static bool PerformTerrainRaycastSorted(Vector3 position, Vector3 direction, float maxDistance, ref RaycastHit hit)
        {
            int num = Physics.RaycastNonAlloc(position, direction, raycastHits, maxDistance, LayerIDs.Terrain.Mask);

            float distance = float.MaxValue;
            // Keeps the hit with the smallest distance; when distances are equal, the earlier
            // entry is kept.
            for(int i = 0; i < num; ++i)
            {
                if(raycastHits[i].distance < distance)
                {
                    distance = raycastHits[i].distance;
                    hit = raycastHits[i];
                }
            }
            return num > 0.0f;
        }

        public static bool PerformTerrainRaycastPrioritized(Vector3 position, Vector3 direction, float maxDistance, ref RaycastHit hit)
        {
            int num = Physics.RaycastNonAlloc(position, direction, raycastHits, maxDistance, LayerIDs.Terrain.Mask);
            if(num > 0)
            {
                // The returned flag is ignored because num > 0 already guarantees a choice.
                GetRelevantRaycastHit(ref raycastHits, num, ref hit);
            }
            return num > 0.0f;
        }

        //====================================================================================================================

        public static bool PerformTerrainSpherecast(Vector3 position, Vector3 direction, float maxDistance, float radius, ref RaycastHit hit)
        {
            int num = Physics.SphereCastNonAlloc(position, radius, direction, raycastHits, maxDistance, LayerIDs.Terrain.Mask);
            if (num > 0)
            {
                // As with the plain raycast, the first buffer entry is taken without comparing
                // distances.
                hit = raycastHits[0];
            }
            return num > 0.0f;
        }

        //====================================================================================================================

        public static bool HasLineOfSight(Vector3 sourcePos, Vector3 targetPos, float maxDist)
        {
            // The ray stops at maxDist, so a target 500 away with maxDist 200 counts as visible
            // when the first 200 units are clear.
            float distance = Mathf.Min(maxDist, Vector3.Distance(targetPos, sourcePos));
            int hits = Physics.RaycastNonAlloc(sourcePos, (targetPos - sourcePos), raycastHits, distance, LayerIDs.Terrain.Mask);

            // Any terrain hit on the segment blocks sight; other layers are ignored.
            return hits == 0;
        }

        //====================================================================================================================

        public static RaycastHit[] GetMultiTerrainIntersectionBelow(Vector3 origin)
        {
            // Allocates a new array on each call; the hits come back in no guaranteed order.
            return Physics.RaycastAll(origin, Vector3.down, 10000.0f, LayerIDs.Terrain.Mask);
        }

        //====================================================================================================================

        public static bool GetTerrainIntersectionBelow(Vector3 origin, out Vector3 intersection)
        {
            intersection = Vector3.zero;

            RaycastHit hit;
            // A single Raycast returns the nearest hit, reaching 10000 units down.
            bool result = Physics.Raycast(origin, Vector3.down, out hit, 10000.0f, LayerIDs.Terrain.Mask);

            if (result)
            {
                intersection = hit.point;
            }
            return result;
        }

        //====================================================================================================================

        public static bool GetTerrainIntersectionBelow(Vector3 origin, bool includeBuildings, out Vector3 intersection, out Vector3 normal)
        {
            intersection = Vector3.zero;
            normal = Vector3.up;

            int mask = LayerIDs.Terrain.Mask;
            if (includeBuildings)
            {
                // A building collider can then be the surface found, as well as terrain.
                mask |= LayerIDs.Building.Mask;
            }

            RaycastHit hit;
            bool result = Physics.Raycast(origin, Vector3.down, out hit, 10000.0f, mask);

            if (result)
            {
                intersection = hit.point;
                normal = hit.normal;
            }
            return result;
        }

        //====================================================================================================================

        private static (bool, RaycastHit) GetClosestValidHit(RaycastHit[] listOfHits, int hitCount)
        {
            // A zero count returns a default hit with found set to false.
            if (hitCount == 0)
            {
                return (false, default(RaycastHit));
            }

            RaycastHit closestHit = new RaycastHit();
            float closestDist = float.MaxValue;
            bool found = false;

            // first find the closest raycasthit
            for (int i = 0; i < hitCount; ++i)
            {
                if (listOfHits[i].distance < closestDist)
                {
                    closestDist = listOfHits[i].distance;
                    closestHit = listOfHits[i];
                    found = true;
                }
            }

            // if this is a terrain hit then check if there is anything else around with a higher priority
            if (found && closestHit.collider.gameObject.layer == LayerIDs.Terrain.ID)
            {
                closestHit = materialLibrary.GetHighestPriorityHit(listOfHits, hitCount);
            }

            return (found, closestHit);
        }

        //====================================================================================================================

        public static bool GetTerrainIntersectionBelow(Vector3 origin, bool includeBuildings, out Vector3 intersection, out Vector3 normal, out PhysicMaterial material)
        {
            if(materialLibrary == null)
            {
                materialLibrary = Resources.Load<MaterialLibrary>("GameMaterials");
            }

            intersection = Vector3.zero;
            normal = Vector3.up;
            material = null;

            int mask = LayerIDs.Terrain.Mask;
            if (includeBuildings)
            {
                mask |= LayerIDs.Building.Mask;
            }

            // The ray length scales with height: from y 100 it is 150 long, reaching down to y
            // -50.
            int hitCount = Physics.RaycastNonAlloc(origin, Vector3.down, raycastHits, origin.y * 1.5f, mask);
            (bool found, RaycastHit hit) = GetClosestValidHit(raycastHits, hitCount);
               
            if (found)
            {
                intersection = hit.point;
                normal = hit.normal;
                // sharedMaterial is the asset on the collider itself, not a per-instance copy.
                material = hit.collider.sharedMaterial;
            }

            return found;
        }

        //====================================================================================================================

        public static float GetHeightAboveTerrainAtPosition(Vector3 position)
        {
            // With the object at y 300 over ground at 120 this gives 180; if no ground is found,
            // height is counted from zero.
            return position.y - GetTerrainHeightAtPosition(position);
        }

        //====================================================================================================================

        public static float GetTerrainHeightAtPosition(Vector3 position)
        {
            float hitHeight = 0.0f;
            // The ray starts at y 10000 and reaches 15000 down, so surfaces between y 10000 and
            // -5000 are found; water counts as a surface here.
            position.y = 10000f;

            RaycastHit hit;
            if (Physics.Raycast(position, Vector3.down * 20000f, out hit, 15000.0f, LayerIDs.Terrain.Mask | LayerIDs.Water.Mask))
            {
                hitHeight = hit.point.y;
            }

            return hitHeight;
        }

        //====================================================================================================================

        public static PhysicMaterial GetTerrainMaterialAtPosition(Vector3 position)
        {
            // Starts at y 10000 and reaches 20000 down through PerformTerrainRaycast, so only the
            // terrain layer is checked, not water.
            Vector3 pos = new Vector3(position.x, 10000f, position.z);

            RaycastHit hit = new RaycastHit();
            if (PerformTerrainRaycast(pos, Vector3.down * 20000.0f, 20000.0f, ref hit))
            {
                return hit.collider.sharedMaterial;
            }

            return null;
        }

        //====================================================================================================================

        public static bool GetTerrainIntersection(Vector3 origin, Vector3 direction, float distance, out Vector3 intersection)
        {
            intersection = Vector3.zero;

            RaycastHit hit;
            // Water counts as a surface alongside terrain here.
            bool result = Physics.Raycast(origin, direction, out hit, distance, LayerIDs.Terrain.Mask | LayerIDs.Water.Mask);

            if (result)
            {
                intersection = hit.point;
            }
            return result;
        }

        //====================================================================================================================

        public static bool GetTerrainIntersectionSphere(Vector3 origin, Vector3 direction, float radius, float distance, bool checkWater, out Vector3 intersection, out Vector3 normal)
        {
            intersection = Vector3.zero;
            normal = Vector3.up;

            // LayerMask converts to and from int implicitly, so it can be combined with the water
            // mask bit by bit.
            LayerMask mask = LayerIDs.Terrain.Mask;
            if (checkWater)
            {
                mask |= LayerIDs.Water.Mask;
            }

            RaycastHit hit;
            bool result = Physics.SphereCast(origin, radius, direction, out hit, distance, mask);

            if (result)
            {
                intersection = hit.point;
                normal = hit.normal;
            }
            return result;
        }

        //====================================================================================================================

        private static bool GetRelevantRaycastHit(ref RaycastHit[] hits, int numOfHits, ref RaycastHit hit)
        {
            if (materialLibrary == null)
            {
                materialLibrary = Resources.Load<MaterialLibrary>("GameMaterials");
            }

            bool result = false;
            // A single hit is returned as it is; with several hits, the library picks one.
            if (numOfHits == 1)
            {
                hit = hits[0];
                result = true;
            }
            else if (numOfHits > 1)
            {
                RaycastHit closestHit = hits[0];
                // Starting from the first hit, the choice is replaced each time
                // materialLibrary.Compare of the current choice against the next hit is positive;
                // the first pass compares hits[0] with itself.
                for (int i = 0; i < numOfHits; i++)
                {
                    if (materialLibrary.Compare(closestHit, hits[i]) > 0)
                    {
                        closestHit = hits[i];
                    }
                }
                hit = closestHit;
                result = true;
            }

            // False only when numOfHits is zero or less.
            return result;
        }
    }
}
