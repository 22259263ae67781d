using UnityEngine;

namespace Falcon.Effects.Utilities
{
    /// <summary>
    /// A wrapper of the existing Unity Particle System,
    /// with additional functionality common in Falcon.
    /// </summary>
    public class ThrottleableParticleSystem
    {
        /// <summary>
        /// Set once in the constructor; every state property forwards to this system directly.
        /// </summary>
        public ParticleSystem ParticleSystem { get; private set; }

        /// <summary>
        /// Setting true stops and setting false plays, so assigning false to a stopped system
        /// starts it.
        /// </summary>
        public bool IsStopped { get => ParticleSystem.isStopped; set => SetPlaying(!value); }
        public bool IsPlaying { get => ParticleSystem.isPlaying; set => SetPlaying(value); }
        public bool IsPaused { get => ParticleSystem.isPaused; set => SetPaused(value); }
        
        /// <summary>
        /// The amount of activity of the particle system in normalized form.
        /// All particle systems feature a base emit speed which is thrrottled 
        /// down and up using this parameter.
        /// </summary>
        public float Throttle { get => throttle; set => SetThrottle(value); }

        /// <summary>
        /// Held as a field because the emission module is a struct handle; writes through it change
        /// the live system.
        /// </summary>
        ParticleSystem.EmissionModule emission;
        /// <summary>
        /// Only maxEmitSpeed starts at 1; minEmitSpeed is 0, so a throttle of 0 sets the emission
        /// rate to zero.
        /// </summary>
        float minEmitSpeed, maxEmitSpeed = 1;
        float throttle;

        // How fast the particle count is throttled up and down
        public float ThrottleUpSpeed;
        public float ThrottleDownSpeed;

        /// <param name="system">The Unity particle system attoched to the game object.</param>
        public ThrottleableParticleSystem(ParticleSystem system)
        {
            ParticleSystem = system;
            emission = ParticleSystem.emission;
            // The inspector's constant emission rate becomes the full-throttle rate; curve modes
            // keep only their constant value.
            maxEmitSpeed = emission.rateOverTime.constant;
        }

        /// <summary>
        /// Sets the target throttle smoothly based on ThrottleUpSpeed and ThrottleDownSpeed.
        /// </summary>
        /// <param name="targetThrottle">The throttle goal.</param>
        public void SetThrottle(float targetThrottle)
        {
            // Equal targets count as increasing, so they take the up-speed branch and land exactly
            // on the target.
            bool throttleIsIncreasing = targetThrottle >= this.throttle;

            // Move towards the target throttle (0-1) using the appropriate timescale
            if (throttleIsIncreasing && ThrottleUpSpeed > 0)
            {
                // Called every frame to ease in: with ThrottleUpSpeed 2 at 60 fps, the throttle
                // rises about 0.033 per call.
                this.throttle = Mathf.MoveTowards(this.throttle, targetThrottle, ThrottleUpSpeed * Time.deltaTime);
            }
            else if (!throttleIsIncreasing && ThrottleDownSpeed > 0)
            {
                this.throttle = Mathf.MoveTowards(this.throttle, targetThrottle, ThrottleDownSpeed * Time.deltaTime);
            }
            else
            {
                // A speed of zero or less means no smoothing, and the throttle jumps straight to
                // the target.
                this.throttle = targetThrottle;
            }

            // Lerp clamps the throttle to 0-1: with a max of 40, a throttle of 0.25 emits 10 per
            // second.
            emission.rateOverTime = Mathf.Lerp(minEmitSpeed, maxEmitSpeed, this.throttle);
        }

        /// <summary>
        /// Play runs only from stopped or paused, so a system already playing is not restarted.
        /// </summary>
        public void Play() { if (ParticleSystem.isStopped || ParticleSystem.isPaused) ParticleSystem.Play(); }
        public void Stop() { if (ParticleSystem.isPlaying) ParticleSystem.Stop(); }
        private void SetPaused(bool paused) { if (paused) ParticleSystem.Pause(); else ParticleSystem.Play(); }
        private void SetPlaying(bool playing) { if (playing) ParticleSystem.Play(); else ParticleSystem.Stop(); }
    }
}
