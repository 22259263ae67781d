/*
 * Chooses a coalition strategic target to patrol over and a random point above it, and can re-pick
 * both later. The orbit point sits Altitude above the target at a random horizontal offset. The
 * offset is tight when other targets exist and wide when there is only one.
 */
using UnityEngine;
using Falcon.Factions;
using Falcon.Game2.Arena2;

namespace Falcon.UniversalAircraft
{
    public class BehaviorCombatAirPatrol : Behavior
    {
        public override BehaviorType Type => BehaviorType.CombatAirPatrol;
        public Vector3 Offset = Vector3.zero;
        public StrategicTarget2 Target;
        public Coalition Coalition;
        public float Altitude = 1500;

        public const float SmallRadius = 1500;
        public const float LargeRadius = 4000;


        public BehaviorCombatAirPatrol(float altitude, Coalition coalition)
        {
            Coalition = coalition;
            Altitude = altitude;
            (Target, Offset) = GetNextCAPTarget();
        }

        public void PickNewCAPTarget()
        {
            (Target, Offset) = GetNextCAPTarget();
        }

        /// <summary>
        /// With more than one coalition target, picks another one and orbits close to it; otherwise
        /// keeps the current target (on the first call, the lone one) and widens the orbit.
        /// </summary>
        private (StrategicTarget2, Vector3) GetNextCAPTarget()
        {
            // Target is null on the first call, so a random coalition target seeds the result;
            // later calls start from the current one.
            StrategicTarget2 newTarget = Target ?? StrategicTarget2.GetRandomTargetWithCoalition(Coalition, exclude: null);
            Vector3 newOffset;

            if (StrategicTarget2.GetCountOfTargetsWithCoalition(Coalition) > 1)
            {
                // Excluding the current target makes the patrol move to a different one.
                newTarget = StrategicTarget2.GetRandomTargetWithCoalition(Coalition, exclude: Target);
                newOffset = GetNewOffset(Altitude, SmallRadius);
            }
            else
            {
                newOffset = GetNewOffset(Altitude, LargeRadius);
            }

            return (newTarget, newOffset);
        }

        public Vector3 GetTargetPosition()
        {
            // The offset is kept relative to the target, so the point follows the target if it
            // moves.
            return Target.transform.position + Offset;
        }

        private static Vector3 GetNewOffset(float altitude, float radius)
        {
            // x and z are drawn independently within the radius, e.g. anywhere in -1500..1500 for
            // SmallRadius; y is the altitude unchanged.
            return new Vector3(Random.Range(-radius, radius),
                altitude,
                Random.Range(-radius, radius));
        }
    }
}
