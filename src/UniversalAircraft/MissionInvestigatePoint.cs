/*
 * Mission to investigate one position; InvestigatePoint is one of the three types UniFlight counts
 * as combat.
 */
using UnityEngine;

namespace Falcon.UniversalAircraft
{
    public class MissionInvestigatePoint : IMission
    {
        public MissionType Type => MissionType.InvestigatePoint;
        public Vector3 FloatingWorldPosition = Vector3.zero;

        public MissionInvestigatePoint(Vector3 floatingWorldPosition)
        {
            FloatingWorldPosition = floatingWorldPosition;
        }
    }
}
