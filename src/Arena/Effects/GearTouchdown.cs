using UnityEngine;
using Falcon;

namespace Arena.Effects
{
    /// <summary>
    /// A class that determines whether an particle effect should be played
    /// when the landing gear touches down.
    /// </summary>
    public class GearTouchdown : MonoBehaviour
    {
        /// <summary>
        /// Updated every frame, so the play condition fires only on the frame the wheel goes from
        /// airborne to grounded.
        /// </summary>
        [Header("References")]
        [SerializeField] private Falcon.Vehicles.FreeWheel wheel = null;
        [SerializeField] private ParticleSystem touchdownFX = null;
        [SerializeField] private Falcon.World.MaterialLibrary materialLibrary = null;

        private bool groundedLastFrame = false;

        private void Update()
        {   // Did the wheel touch down this frame?
            if (wheel.IsGrounded != groundedLastFrame && wheel.IsGrounded &&
                // Is the wheel touching down on a hard material?
                materialLibrary.IsHard(wheel.GroundedMaterial) &&
                // Are the wheels actually touching it (not sling-based contact)?
                Mathf.Abs(wheel.RPM) < 15f)
            {   // Is the wheel going fast enough to kick up some smoke?
                // 625 is 25 squared, so smoke needs wheel speed above 25 units per second; the
                // isPlaying check stops restarts mid-effect.
                if (wheel.WheelVelocity.sqrMagnitude > 625f && !touchdownFX.isPlaying)
                {
                    touchdownFX.Play();
                }
            }

            groundedLastFrame = wheel.IsGrounded;
        }
    }
}
