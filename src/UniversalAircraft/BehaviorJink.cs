/*
 * Jink behaviour data naming the Target to evade and how long to jink; both come from the
 * constructor.
 */
namespace Falcon.UniversalAircraft
{
    using Targeting;

    public class BehaviorJink : Behavior
    {
        public override BehaviorType Type =>
            BehaviorType.Jink;

        public Target EvadeTarget;
        public float Duration = 5;

        public BehaviorJink(Target evadeTarget, float duration)
        {
            EvadeTarget = evadeTarget;
            Duration = duration;
        }
    }
}
