/*
 * Supplies spawn poses for an airfield: runway spawns sit on a runway's centerline point with that
 * runway's rotation, while ramp spawns cycle through the ramp transforms on successive calls. Each
 * falls back to the airfield's own position and rotation when its list is empty. Runway setup runs
 * on Start only when the flag is set; otherwise a caller must invoke InitializeRunways.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Falcon.Game2
{
    public class Airfield2 : MonoBehaviour
    {
        public string DisplayName = "";

        [SerializeField] private Transform TowerView;
        
        [SerializeField] private List<Transform> RampSpawns = new();

        public List<Airfields.Runway> Runways = new();

        [SerializeField] private bool InitializeRunwaysOnStart = false;

        private int rampIndex = 0;

        private void Awake()
        {
            // Overwrites any value set in the inspector, so DisplayName always ends up as the
            // GameObject's name.
            DisplayName = this.name;
        }

        private void Start()
        {
            if(InitializeRunwaysOnStart)
            {
                InitializeRunways();
            }
        }

        public Transform GetTowerView()
        {
            return TowerView;
        }

        public (Vector3, Quaternion) GetRunwaySpawn()
        {
            return GetRunwaySpawn(0);
        }

        public (Vector3, Quaternion) GetRunwaySpawn(int runwayIndex)
        {
            if (Runways.Count == 0)
            {
                return (transform.position, transform.rotation);
            }

            // The index wraps around the list: with 3 runways, index 4 selects runway 1.
            Airfields.Runway runway = Runways[runwayIndex % Runways.Count];
            Vector3 position = runway.GetCenterlinePoint();
            Quaternion rotation = runway.transform.rotation;
            return (position, rotation);
        }

        public (Vector3, Quaternion) GetRampSpawn()
        {
            var spawn = GetRampSpawnTransform(rampIndex);
            // Advancing after each call cycles through the ramps; with 2 ramps, successive calls
            // use 0, 1, 0, 1.
            rampIndex++;
            return spawn;
        }

        public void InitializeRunways()
        {
            foreach (var runway in Runways)
            {
                runway.InitializeRunway();
            }
        }

        private (Vector3, Quaternion) GetRampSpawnTransform(int rampIndex)
        {
            if (RampSpawns.Count == 0)
            {
                return (transform.position, transform.rotation);
            }

            Transform ramp = RampSpawns[rampIndex % RampSpawns.Count];
            return (ramp.position, ramp.rotation);
        }
    }
}
