/*
 * Describes a climb along a horizontal heading for a set duration, optionally toward a target
 * altitude, and turns that heading into a climb vector of fixed steepness.
 */
using UnityEngine;

namespace Falcon.UniversalAircraft
{
    public class BehaviorClimb : Behavior
    {
        public override BehaviorType Type => BehaviorType.Climb;

        public bool UseHardClimb;
        
        public bool UseTargetAltitude;

        public Vector3 ClimbDirection = Vector3.forward;
        public float Duration = 10;
        public float TargetAltitudeM = 2000;

        public BehaviorClimb(Vector3 climbDirection, float duration, bool useHardClimb)
        {
            ClimbDirection = climbDirection;
            Duration = duration;
            UseHardClimb = useHardClimb;
        }

        public BehaviorClimb(Vector3 climbDirection, float duration, float targetAltitudeM, bool useHardClimb)
        {
            ClimbDirection = climbDirection;
            Duration = duration;
            TargetAltitudeM = targetAltitudeM;
            // Only this constructor turns on the altitude goal; the other constructor leaves
            // TargetAltitudeM at its 2000 default.
            UseTargetAltitude = true;
            UseHardClimb = useHardClimb;
        }

        public Vector3 GetTrueClimbDirection()
        {
            Vector3 trueClimbDirection = ClimbDirection;
            trueClimbDirection.y = 0;
            trueClimbDirection.Normalize();
            // The heading is flattened and set to unit length first, so the climb steepness is the
            // same for any input: (3,5,4) becomes (0.6,0,0.8), then (0.6,0.35,0.8) for a normal
            // climb.
            trueClimbDirection.y = UseHardClimb ? 0.70f : 0.35f;
            return trueClimbDirection;
        }
    }
}
