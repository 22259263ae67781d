/*
 * Mission holding one Target, reported as AttackAircraft, which UniFlight treats as a combat
 * mission.
 */
using Falcon.Targeting;
using UnityEngine;
#nullable enable

namespace Falcon.UniversalAircraft
{
    public class MissionAttackAircraft : IMission
    {
        public MissionType Type => MissionType.AttackAircraft;
        public Target Target;

        public MissionAttackAircraft(Target target)
        {
            Target = target;
        }
    }
}
