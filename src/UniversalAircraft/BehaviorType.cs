/*
 * Fourteen aircraft behavior kinds; IdleOrbit comes first, so an unset BehaviorType field reads as
 * IdleOrbit.
 */
namespace Falcon.UniversalAircraft
{
    public enum BehaviorType
    {
        IdleOrbit,
        Straight,
        Pursuit,
        Jink,
        Break,
        Climb,
        Separate,
        FlyWaypoints,
        Dogfight,
        StrafeGround,
        AttackFlight,
        StrafeAirborne,
        InvestigatePoint,
        CombatAirPatrol
    }
}
