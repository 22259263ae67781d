/*
 * Plays a looping wheel-rolling sound whose volume and pitch follow the wheel's ground speed in
 * knots. Both ease toward their targets at kVolumeSpeed per second. The clip is chosen from the
 * material the wheel touches. Playback starts at a random point in the clip when volume rises
 * above 0.01 and stops when it falls below.
 */
using Falcon.Vehicles;
using Falcon.World;
using UnityEngine;
using Falcon.Constants;

namespace Falcon.Effects
{
    public class GearRollingAudio : MonoBehaviour
    {
        [SerializeField] private FreeWheel wheel = null;
        [SerializeField] private MaterialLibrary materialLibrary = null;

        [Space]
        [SerializeField] private float maxVolumeAtSpeed = 0.5f;
        /// <summary>
        /// Speed at which volume reaches maxVolumeAtSpeed and pitch reaches maxPitch; these are the
        /// upper ends of both ranges.
        /// </summary>
        [Tooltip("Speed (kt) at which the rolling sound is at its highest volume.")]
        [SerializeField] private float maxSpeed = 120.0f;
        [SerializeField] private float maxPitch = 1.2f;
        [SerializeField] private float minPitch = 0.9f;

        [Space]
        [SerializeField] private AudioSource rollingAudio = null;
        [SerializeField] private AudioClip dirtClip = null;
        [SerializeField] private AudioClip roadClip = null;

        private float pitch = 1.0f;
        private float volume;

        /// <summary>
        /// Volume and pitch change by at most this much per second.
        /// </summary>
        private const float kVolumeSpeed = 2.0f;

        private void Awake()
        {
            rollingAudio.playOnAwake = false;
            rollingAudio.loop = true;

            rollingAudio.Stop();

            // The source needs a clip assigned here already. A random start offset keeps several
            // wheels from sounding in phase.
            rollingAudio.time = UnityEngine.Random.Range(0.0f, rollingAudio.clip.length);
        }

        void FixedUpdate()
        {
            if (wheel.IsGrounded)
            {
                var kts = wheel.WheelVelocity.magnitude * Units.MetersPerSecondToKnots;

                // For example, with maxSpeed 120 a speed of 60 kt gives s 0.5, a target volume of
                // 0.25 and a target pitch of 1.05 at the default settings.
                var s = Mathf.InverseLerp(0.0f, maxSpeed, kts);

                float topVolume = Mathf.Lerp(0.0f, maxVolumeAtSpeed, s);
                float topPitch = Mathf.Lerp(minPitch, maxPitch, s);

                volume = Mathf.MoveTowards(volume, topVolume, kVolumeSpeed * Time.fixedDeltaTime);
                pitch = Mathf.MoveTowards(pitch, topPitch, kVolumeSpeed * Time.fixedDeltaTime);

                // Dirt is the default, so materials that are neither ground nor hard also get
                // dirtClip.
                AudioClip targetClip = dirtClip;

                if (materialLibrary.IsGround(wheel.GroundedMaterial))
                {
                    targetClip = dirtClip;
                }
                else if (materialLibrary.IsHard(wheel.GroundedMaterial))
                {
                    targetClip = roadClip;
                }

                // The clip is assigned only on change, so the same clip is not assigned again
                // every step.
                if (targetClip != rollingAudio.clip)
                {
                    rollingAudio.clip = targetClip;
                }
            }
            else
            {
                // In the air only the volume fades; the pitch keeps its last value.
                volume = Mathf.MoveTowards(volume, 0.0f, kVolumeSpeed * Time.fixedDeltaTime);
            }

            if (volume > 0.01f && !rollingAudio.isPlaying)
            {
                rollingAudio.Play();
                // The offset is chosen after Play, so each restart begins at a random point in the
                // current clip.
                rollingAudio.time = UnityEngine.Random.Range(0.0f, rollingAudio.clip.length);
            }
            else if (volume < 0.01f && rollingAudio.isPlaying)
            {
                rollingAudio.Stop();
            }

            // Volume and pitch are pushed to the source only while it plays.
            if (rollingAudio.isPlaying)
            {
                rollingAudio.volume = volume;
                rollingAudio.pitch = pitch;
            }
        }
    }
}
