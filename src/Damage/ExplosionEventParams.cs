/*
 * Pairs an explosion with the damage it deals so both travel as one value.
 */
namespace Falcon.Damage
{
    public struct ExplosionEventParams
    {
        public Explosion Explosion;
        public DamageSource Damage;

        public ExplosionEventParams(Explosion explosion, DamageSource damage)
        {
            this.Explosion = explosion;
            this.Damage = damage;
        }
    }
}
