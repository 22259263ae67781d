/*
 * Separate behaviour data: the Target to move away from, the distance to reach, and a maximum
 * duration, all set by the constructor.
 */
namespace Falcon.UniversalAircraft
{
    using Falcon.Targeting;
    
    public class BehaviorSeparate : Behavior
    {
        public override BehaviorType Type =>
            BehaviorType.Separate;

        public Target SeparateFrom;
        public float TargetDistance = 4000;
        public float MaxDuration = 10;

        public BehaviorSeparate(Target separateFrom, float targetDistance, float maxDuration)
        {
            SeparateFrom = separateFrom;
            TargetDistance = targetDistance;
            MaxDuration = maxDuration;
        }
    }
}
