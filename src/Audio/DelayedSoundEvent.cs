/*
 * Fires a UnityEvent once, when a sphere growing from a fixed position at 686 units per second
 * reaches the camera. The owner must call Update every frame with the camera position and frame
 * time.
 */
using FMODUnity;
using UnityEngine;
using Falcon.Game2.Cameras;
using UnityEngine.Events;
using Falcon.Utilities;

namespace Falcon.Audio
{
    public class DelayedSoundEvent
    {

        public Vector3 SoundPosition;
        public UnityEvent EventToTrigger;

        private float soundBubble;

        public bool WasTriggered {get; private set;}

        public DelayedSoundEvent(Vector3 position, UnityEvent eventToTrigger)
        {
            SoundPosition = position;
            EventToTrigger = eventToTrigger;
        }

        public void Update(Vector3 cameraPosition, float deltaTime)
        {
            // After the event fires, every later call returns at once.
            if (WasTriggered)
                return;

            // For example, at 60 fps the radius grows by about 11.4 per call, so a camera 686
            // units away triggers after about one second.
            soundBubble += 686 * deltaTime; //Speed of sound at sea level.

            if (Maths.IsDistanceCloserThan(cameraPosition, SoundPosition, soundBubble))
            {
                EventToTrigger.Invoke();
                WasTriggered = true;
            }
        }
    }
}
