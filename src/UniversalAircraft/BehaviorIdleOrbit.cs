/*
 * Idle orbit behaviour data holding the target altitude in meters; the constructor always
 * overrides the 2000 m default.
 */
using UnityEngine;

namespace Falcon.UniversalAircraft
{
    public class BehaviorIdleOrbit : Behavior
    {
        public override BehaviorType Type => BehaviorType.IdleOrbit;
        public float TargetAltitudeMeters = 2000;

        public BehaviorIdleOrbit(float targetAltitudeMeters)
        {
            TargetAltitudeMeters = targetAltitudeMeters;
        }
    }
}
