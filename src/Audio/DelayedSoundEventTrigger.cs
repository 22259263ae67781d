/*
 * Delays a sound by distance as a MonoBehaviour. After Play, each frame grows a radius around this
 * object at 686 units per second. When the FMOD listener falls inside that radius, the component
 * invokes OnSoundHeard, adds camera shake at its position and can destroy its GameObject. Start
 * can call Play and unparent the object, so its world position no longer follows the former
 * parent.
 */
using FMODUnity;
using UnityEngine;
using Falcon.Game2.Cameras;
using UnityEngine.Events;
using Falcon.Utilities;

namespace Falcon.Audio
{
    public class DelayedSoundEventTrigger : MonoBehaviour
    {
        [SerializeField] private bool playOnStart = true;
        [SerializeField] private bool detachOnStart = true;
        [SerializeField] private bool destroyOnFinished = true;

        public float ShakeMinRadius = 100;
        public float ShakeMaxRadius = 1000;
        public float ShakeStrength = 1;

        private float soundBubble;

        public UnityEvent OnSoundHeard;

        public bool WasStarted { get; private set; }
        public bool WasTriggered { get; private set; }

        private void Start()
        {
            if (playOnStart)
                Play();

            if (detachOnStart)
                transform.SetParent(null);
        }

        // Update is called once per frame
        void Update()
        {
            // Before Play the radius stays at zero, so the delay is measured from Play, not from
            // Start.
            if (!WasStarted || WasTriggered)
                return;

            Vector3 cameraPosition = FalconStudioListenerPro.Instance.Position;

            soundBubble += 686 * Time.deltaTime; //Speed of sound at sea level.

            if (Maths.IsDistanceCloserThan(FalconStudioListenerPro.Instance.Position, this.transform.position, soundBubble))
            {
                OnSoundHeard.Invoke();
                // Shake is centred on this object and uses the radius and strength fields, which
                // are editable per instance.
                Falcon.Game2.Cameras.CameraShake.AddShakeAtPosition(this.transform.position, ShakeMinRadius, ShakeMaxRadius, ShakeStrength);
                WasTriggered = true;
                if (destroyOnFinished)
                { 
                    Destroy(gameObject); 
                }
            }
        }

        public void Play()
        {
            // Repeat calls are ignored, so a started or finished trigger never restarts its
            // radius.
            if (WasStarted || WasTriggered)
                return;

            WasStarted = true;
        }
    }
}
