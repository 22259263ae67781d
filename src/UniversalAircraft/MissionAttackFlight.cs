/*
 * Mission aimed at a whole UniFlight; UniFlight treats its AttackFlight type as a combat mission.
 */
using Falcon.Targeting;
using UnityEngine;
#nullable enable

namespace Falcon.UniversalAircraft
{
    public class MissionAttackFlight : IMission
    {
        public MissionType Type => MissionType.AttackFlight;
        public UniFlight Target;

        public MissionAttackFlight(UniFlight flight)
        {
            Target = flight;
        }
    }
}
