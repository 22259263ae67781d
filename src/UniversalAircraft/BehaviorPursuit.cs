/*
 * Pursuit behaviour data: the Target to chase, a duration and a turn power. The two-argument
 * constructor leaves TurnPower at its default of 1.
 */
using UnityEngine;
using Falcon.Targeting;

namespace Falcon.UniversalAircraft
{
    public class BehaviorPursuit : Behavior
    {
        public override BehaviorType Type => BehaviorType.Pursuit;
        public Target Target;
        public float Duration = 5;
        public float TurnPower = 1;

        public BehaviorPursuit(Target target, float duration)
        {
            Target = target;
            Duration = duration;
        }

        /// <summary>
        /// In this overload, turn power comes before duration, the reverse of the field order.
        /// </summary>
        public BehaviorPursuit(Target target, float turnPower, float duration)
        {
            Target = target;
            Duration = duration;
            TurnPower = turnPower;
        }
    }
}
