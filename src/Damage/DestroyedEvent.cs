/*
 * Event payload carrying the destroyed Damageable and its DamageSource.
 */
namespace Falcon.Damage
{
    public struct DestroyedEvent
    {
        public Damageable Destroyed;
        public DamageSource DamageSource;
    }
}
