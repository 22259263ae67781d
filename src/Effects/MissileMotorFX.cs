/*
 * Controls a missile motor's visuals: a dot effect, an optional flame and an optional FalconTrail.
 * Fire and Stop switch them together and do nothing if the motor is already in that state.
 * DetachAndDestroy unparents the effects so they outlive the missile. Update then destroys this
 * object once no particles remain.
 */
using UnityEngine;

namespace Falcon.Effects
{
    public class MissileMotorFX : MonoBehaviour
    {
        //Effects
        [SerializeField]
        private ParticleSystem dotFX = null;

        [SerializeField]
        private ParticleSystem flameFX = null;

        [SerializeField]
        private FalconTrail trailFX = null;

        /// <summary>
        /// Guards Fire and Stop so repeated calls have no effect.
        /// </summary>
        public bool IsRunning { get; private set; }

        public bool IsToBeDestroyed { get; private set; }

        public bool AreAnyParticlesActive
        {
            // dotFX must be assigned; flameFX and trailFX are optional and checked for null.
            get { return dotFX.particleCount > 0 || (flameFX != null && flameFX.particleCount > 0); }
        }

        private void Update()
        {
            // Destruction waits for the remaining particles to die out after DetachAndDestroy.
            if (IsToBeDestroyed && !AreAnyParticlesActive)
            {
                Destroy(gameObject);
            }
        }

        public void Fire()
        {
            if (IsRunning) return;
            dotFX.Play();

            if (flameFX != null)
                flameFX.Play();

            if (trailFX != null)
                trailFX.SetEmitting(true);

            IsRunning = true;
        }

        public void Stop()
        {
            if (IsRunning)
            {
                dotFX.Stop();

                if (flameFX != null)
                    flameFX.Stop();

                if (trailFX != null)
                    trailFX.SetEmitting(false);

                IsRunning = false;
            }
        }

        public void DetachAndDestroy()
        {
            // The flag is set first; Update removes the object once its particles are gone.
            IsToBeDestroyed = true;
            transform.SetParent(null);

            Stop();

            if (trailFX != null)
            {
                // The trail is unparented separately so it can keep fading on its own and clear
                // itself when finished.
                trailFX.transform.SetParent(null);
                trailFX.SetEmitting(false);
                trailFX.DestroyWhenFinished = true;
            }
        }
    }  
}
