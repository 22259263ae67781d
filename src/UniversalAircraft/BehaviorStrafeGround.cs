/*
 * Holds the ground target for a strafing behavior, given when the behavior is created.
 */
using Falcon.Targeting;
using UnityEngine;

namespace Falcon.UniversalAircraft
{
    public class BehaviorStrafeGround : Behavior
    {
        public override BehaviorType Type => BehaviorType.StrafeGround;

        public Target Target;

        public BehaviorStrafeGround(Target target)
        {
            Target = target;
        }
    }
}
