using Falcon.Utilities;
using UnityEngine;

namespace Falcon.Database
{
    /// <summary>
    /// Anchor transforms for each display stand, dropped onto the terrain when the scene wakes.
    /// </summary>
    public class DatabasePositions : MonoBehaviour
    {
        public Transform AircraftPlayer;
        public Transform Aircraft;
        public Transform Vehicle;
        public Transform Munition;
        public Transform Sea;

        // Clamp the positions down to the terrain. 
        // The transforms that define the positions are meant to be floating and do not need to be interacted with.
        void Awake()
        {
            // Aircraft is not clamped, so the non-fancy aircraft spawns exactly where the
            // transform is placed.
            AircraftPlayer.position = GetGroundClampedPosition(AircraftPlayer.position);
            Vehicle.position = GetGroundClampedPosition(Vehicle.position);
            Munition.position = GetGroundClampedPosition(Munition.position);
            Sea.position = GetGroundClampedPosition(Sea.position);
        }

        Vector3 GetGroundClampedPosition(Vector3 position)
        {
            // Probes from 50 units above, so an anchor up to 50 units below the ground still finds
            // it; the hit result is not checked.
            TerrainTools.GetTerrainIntersectionBelow(position + Vector3.up * 50f, out Vector3 clampedPosition);
            return clampedPosition;
        }
    }
}
