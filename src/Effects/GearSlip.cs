/*
 * Plays touchdownFx, including its children, while the wheel is slipping on a hard material. It
 * stops the effect as soon as that condition ends.
 */
using Falcon.Vehicles;
using Falcon.World;
using UnityEngine;


namespace Falcon.Effects
{
    public class GearSlip : MonoBehaviour
    {
        [SerializeField] private FreeWheel wheel = null;
        [SerializeField] private ParticleSystem touchdownFx = null;

        [Space]
        [SerializeField] private MaterialLibrary materialLibrary = null;

        private void Update()
        {
            var shouldPlayEffect = wheel.IsWheelSlipping && materialLibrary.IsHard(wheel.GroundedMaterial);

            if (shouldPlayEffect)
            {
                // Play is only issued from a stopped or paused state, so an effect that is already
                // running is not restarted each frame.
                if (touchdownFx.isStopped || touchdownFx.isPaused)
                {
                    touchdownFx.Play(true);
                    return;
                }
            }

            if (!shouldPlayEffect && touchdownFx.isPlaying)
            {
                touchdownFx.Stop();
            }
        }
    }
}
