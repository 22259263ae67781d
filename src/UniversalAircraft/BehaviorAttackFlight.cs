/*
 * Holds the flight to attack, supplied when the attack behavior is created.
 */
namespace Falcon.UniversalAircraft
{
    public class BehaviorAttackFlight : Behavior
    {
        public override BehaviorType Type => BehaviorType.AttackFlight;

        public UniFlight Target;

        public BehaviorAttackFlight(UniFlight flight)
        {
            Target = flight;
        }
    }
}
