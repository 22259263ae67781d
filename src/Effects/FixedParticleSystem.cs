/*
 * Advances Particles by hand by Time.fixedDeltaTime on each physics step, optionally including
 * child systems.
 */
using UnityEngine;

namespace Falcon.Effects
{
	public class FixedParticleSystem : MonoBehaviour
    {
		public ParticleSystem Particles;
		public bool WithChildren;

        [Tooltip("I'm not totally sure what this does.")]
        public bool FixedTimestep;

        private void FixedUpdate()
        {
            // Only systems that already hold particles are stepped, so emission must be started
            // some other way.
            if (Particles.particleCount > 0)
            {
                Particles.Simulate(Time.fixedDeltaTime, WithChildren, false, false);
            }
        }
    }
}
