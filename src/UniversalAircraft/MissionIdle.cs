/*
 * Idle mission holding one altitude; the constructor always replaces the field's 1000 default.
 */
using Falcon.Targeting;
using UnityEngine;
#nullable enable

namespace Falcon.UniversalAircraft
{
    public class MissionIdle : IMission
    {
        public MissionType Type => MissionType.Idle;
        public float AltitudeM = 1000;

        public MissionIdle(float altitudeM)
        {
            AltitudeM = altitudeM;
        }
    }
}
