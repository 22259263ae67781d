/*
 * Straight-flight behaviour data: a direction, a duration, and whether the leg is flown to build
 * up speed.
 */
using UnityEngine;

namespace Falcon.UniversalAircraft
{
    public class BehaviorStraight : Behavior
    {
        public override BehaviorType Type => BehaviorType.Straight;

        public Vector3 Direction = Vector3.forward;
        public float Duration = 5;
        public bool IsForBuildingSpeed = false;

        /// <summary>
        /// The useToBuildSpeed argument is stored as IsForBuildingSpeed.
        /// </summary>
        public BehaviorStraight(Vector3 direction, float duration, bool useToBuildSpeed)
        {
            Direction = direction;
            Duration = duration;
            IsForBuildingSpeed = useToBuildSpeed;
        }
    }
}
