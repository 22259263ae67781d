/*
 * Plays a flyby sound when this object passes close to the FMOD listener at high relative speed.
 * Each physics step it measures distance and relative speed. It projects the listener onto the
 * object's line of travel to estimate the time until closest approach. It plays the emitter once
 * that time drops under a second, then waits out a cooldown before it can play again.
 */
using FMODUnity;
using UnityEngine;

namespace Falcon.Audio
{
    public class FlybyAudio : MonoBehaviour
    {
        [SerializeField] StudioEventEmitter emitter;
        [EventRef] public string FlybyEventName = "";
        Rigidbody rigid;
        float lastDistance;
        float cooldown;

        void Awake()
        {
            rigid = GetComponentInParent<Rigidbody>();
        }

        void FixedUpdate()
        {
            if (FalconStudioListenerPro.Instance == null)
                return;

            emitter.Event = FlybyEventName;

            var listenPos = FalconStudioListenerPro.Instance.Position;
            var velocity  = rigid.velocity;
            var distance  = Vector3.Distance(listenPos, transform.position);
            var velocityDiff = FalconStudioListenerPro.Instance.ListenVelocity - velocity;
            // Despite the name, this is relative speed in m/s; the gate below needs less than 500
            // m of distance and more than 100 m/s of relative speed.
            var closeness = Mathf.Abs(velocityDiff.magnitude);
            cooldown -= Time.fixedDeltaTime;

            if (distance < 500 && closeness > 100)
            {
                var projection = Vector3.Project(listenPos - transform.position, velocity.normalized) + transform.position;
                // Time to the closest point uses speed scaled by 1.2: 300 m still to go at 250 m/s
                // gives 300 / 300 = 1 s.
                var distanceTime = (projection - transform.position).magnitude / (velocity.magnitude * 1.2f);
                // Mathf.Sign returns 1 for zero or positive input, so this is true only when the
                // distance shrank since the last recorded step.
                var isClosing = Mathf.Sign(distance - lastDistance) < 1;

                if (distanceTime < 1 && isClosing && cooldown <= 0)
                {
                    var finalDistance = Vector3.Distance(projection, listenPos);

                    // The cooldown is twice the scaled time to pass: a distanceTime of 0.5 s
                    // blocks replays for 1.2 s.
                    cooldown = distanceTime * 1.2f * 2;
                    emitter.Play();
                    emitter.SetParameter("FlybyDistance", finalDistance);
                }

                // lastDistance is refreshed only while inside the distance and speed gate, so the
                // first check after re-entering compares against an older value.
                lastDistance = distance;
            }
        }
    }
}
