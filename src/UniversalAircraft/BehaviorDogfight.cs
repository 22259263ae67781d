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
            startTime = Time.time;
        }

        /// <summary>
        /// Untimed dogfights never finish by time. startTime is set when a timed dogfight is
        /// created, so the elapsed time is measured from then.
        /// </summary>
        public bool IsDurationFinished()
        {
            if (IsTimeLimited == false) return false;
            return (Time.time - startTime) > Duration;
        }
    }
}
