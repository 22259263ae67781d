/*
 * Holds an airborne target to strafe with its minimum distance and speed limits, plus the strafe
 * state, egress direction and egress time.
 */
using UnityEngine;
using Falcon.Targeting;

namespace Falcon.UniversalAircraft
{
    public class BehaviorStrafeAirborne : Behavior
    {
        public override BehaviorType Type => BehaviorType.StrafeAirborne;

        public Target Target;
        public float TargetMinDistance = 1000;
        public float TargetMinSpeed = 50;
        public StrafeState State;
        public Vector3 EgressDirection = Vector3.forward;
        public float EgressElapsedTime;

        public BehaviorStrafeAirborne(Target target, float minDistance, float minSpeed)
        {
            Target = target;
            TargetMinDistance = minDistance;
            TargetMinSpeed = minSpeed;
        }

        public bool IsTargetOverMinSpeed()
        {
            // Compares the target's speed, the length of its velocity, strictly above
            // TargetMinSpeed, 50 by default.
            return Target.Velocity.magnitude > TargetMinSpeed;
        }
    }
}
