using UnityEngine;
using Falcon.Targeting;

namespace Falcon.UniversalAircraft
{
    /// <summary>
    /// Dogfight against one target, optionally limited to Duration seconds.
    /// </summary>
    public class BehaviorDogfight : Behavior
    {
        public override BehaviorType Type => BehaviorType.Dogfight;

        public Target Target;
        public bool IsTimeLimited;
        public float Duration = 60;
        private float startTime;

        public BehaviorDogfight(Target target)
        {
            Target = target;
        }

        public BehaviorDogfight(Target target, float duration)
        {
            Target = target;
            IsTimeLimited = true;
            Duration = duration;
        }

        /// <summary>
        /// Untimed dogfights never finish by time. startTime is never set here, so the elapsed time
        /// is measured from zero.
        /// </summary>
        public bool IsDurationFinished()
        {
            if (IsTimeLimited == false) return false;
            return (Time.time - startTime) > Duration;
        }
    }
}
