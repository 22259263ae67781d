/*
 * Combat air patrol mission holding one altitude, which the constructor always sets over the 1000
 * default.
 */
using Falcon.Targeting;
using UnityEngine;
#nullable enable

namespace Falcon.UniversalAircraft
{
    public class MissionCombatAirPatrol : IMission
    {
        public MissionType Type => MissionType.CombatAirPatrol;
        public float Altitude = 1000f;

        public MissionCombatAirPatrol(float altitude)
        {
            Altitude = altitude;
        }
    }
}
