/*
 * Seven mission types; None is value 0 and so the default.
 */
namespace Falcon.UniversalAircraft
{
    public enum MissionType
    {
        None,
        Idle,
        FlyPath,
        AttackAircraft,
        AttackFlight,
        InvestigatePoint,
        CombatAirPatrol
    }
}
