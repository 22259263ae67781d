/*
 * Holds a point to investigate, a scan cooldown that starts at 0, and a DistanceToComplete
 * constant of 2500.
 */
using Falcon;
using Falcon.Game2.Arena2;
using UnityEngine;

namespace Falcon.UniversalAircraft
{
    public class BehaviorInvestigatePoint : Behavior
    {
        public override BehaviorType Type => BehaviorType.InvestigatePoint;

        public Vector3 FloatingWorldPosition = Vector3.zero;
        public float ScanCooldown = 0;
        public const float DistanceToComplete = 2500;

        public BehaviorInvestigatePoint(Vector3 floatingWorldPosition)
        {
            FloatingWorldPosition = floatingWorldPosition;
        }

        public void ResetScanCooldown()
        {
            // Restarts the cooldown at 1, where the constructor leaves it at 0.
            ScanCooldown = 1;
        }
    }
}
