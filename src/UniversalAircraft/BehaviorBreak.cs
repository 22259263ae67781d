/*
 * Break behaviour data: a direction to break toward, a maximum duration, and a flag that forces
 * the behaviour to run for that duration.
 */
using UnityEngine;

namespace Falcon.UniversalAircraft
{
    public class BehaviorBreak : Behavior
    {
        public override BehaviorType Type => BehaviorType.Break;
        public Vector3 BreakDirection = Vector3.forward;
        public float MaxDuration = 10;
        public bool ForceDuration = false;

        /// <summary>
        /// The duration argument is stored as MaxDuration, and forceDuration is stored as
        /// ForceDuration.
        /// </summary>
        public BehaviorBreak(Vector3 breakDirection, float duration, bool forceDuration)
        {
            BreakDirection = breakDirection;
            MaxDuration = duration;
            ForceDuration = forceDuration;
        }
    }
}
