/*
 * Drives the afterburner-off exhaust trail from a fixed pool of FalconTrailSegment objects held in
 * a queue, built once in Awake from LinePrefab. The segment at the front of the queue is the only
 * one that may emit. Each time emission starts or stops, the front segment is rotated to the back,
 * so older trails keep drifting and fading while a recycled segment starts a new one. Every frame,
 * all segments receive the same emitter position, exhaust velocity, wind and delta time.
 * Floating-origin shifts are forwarded to each segment so that existing points move with the
 * world.
 */
using Falcon.Utilities;
using Falcon.World;
using System.Collections.Generic;
using UnityEngine;

namespace Falcon.Effects
{
    public class FalconTrailEngine : MonoBehaviour
    {
        /// <summary>
        /// Throttle and AfterburnThrottle are read every Update; they can be set here or through
        /// SetThrottles.
        /// </summary>
        [Header("Input")]
        [Range(0.0f, 1.0f)] public float Throttle;
        [Range(0.0f, 1.0f)] public float AfterburnThrottle;

        /// <summary>
        /// The speed at which new trail points leave the nozzle, chosen from Throttle between 0.5
        /// and 1 by the same remap that sets the alpha.
        /// </summary>
        [Header("Engine Properties")]
        public float MinEmitSpeed = 25.0f;
        public float MaxEmitSpeed = 50.0f;

        /// <summary>
        /// Alpha written into the second alpha key of the live segment's gradient, chosen from the
        /// same Throttle range.
        /// </summary>
        [Range(0.0f, 1.0f)] public float MaxAlpha = 0.5f;
        [Range(0.0f, 1.0f)] public float MinAlpha = 0.0f;

        /// <summary>
        /// When set, the GameObject is destroyed on the first Update in which no segment holds any
        /// points, which includes the case where nothing was ever emitted.
        /// </summary>
        [Space]
        public bool DestroyWhenFinished = false;

        [Header("Trail Properties")]
        [SerializeField] private LineRenderer LinePrefab = null;
        /// <summary>
        /// Passed to every segment, which gives the params its own random Seed.
        /// </summary>
        [SerializeField] private FalconTrailPointParams PointParameters;
        [SerializeField] private float MinDistanceBetweenPoints = 5.0f;
        /// <summary>
        /// Sets how many trails can exist at once; each start of emission reuses the segment that
        /// waited longest in the queue.
        /// </summary>
        [SerializeField] private int MaxTrailSegments = 3;
        [SerializeField] private int MaxPointsPerSegment = 300;

        /// <summary>
        /// Front of the queue is the current or next emitting segment; rotation order decides which
        /// old trail is wiped next.
        /// </summary>
        private Queue<FalconTrailSegment> falconTrails = new Queue<FalconTrailSegment>();

        /// <summary>
        /// Emission state and throttle from the previous frame, used to act only on changes.
        /// </summary>
        private bool wasEmitting = false;
        private float lastThrottle = 0.0f;

        private void Awake()
        {
            // Instantiate the predefined number of trails.
            for (int i = 0; i < MaxTrailSegments; i++)
            {
                // Each segment gets its own LineRenderer child so that fading trails render
                // independently of the live one.
                LineRenderer instance = Instantiate(LinePrefab, this.transform);

                FalconTrailSegment falconTrail = new FalconTrailSegment(instance, PointParameters, MinDistanceBetweenPoints, MaxPointsPerSegment);
                falconTrails.Enqueue(falconTrail);
            }

            // Subscribed here and removed in OnDestroy, so a destroyed engine is not called by
            // later origin shifts.
            FloatingOrigin.OnOriginShiftFinished += ShiftParticles;
        }

        private void OnDestroy()
        {
            FloatingOrigin.OnOriginShiftFinished -= ShiftParticles;
        }

        private void Update()
        {
            // Trails form only above half throttle and with afterburner below 0.2.
            bool emitThisFrame = Throttle > 0.5f && AfterburnThrottle < 0.2f;
            bool emissionChanged = emitThisFrame != wasEmitting;
            bool throttleChanged = Throttle != lastThrottle;

            // Emission state has changed. Swap the first trail and put it at the back of the queue.
            if (emissionChanged)
            {
                // Starting: the front segment is stopped and sent to the back, then the new front
                // is switched on, which clears its old points.
                if (emitThisFrame)
                {
                    FalconTrailSegment newNozzle = falconTrails.Dequeue();
                    newNozzle.IsEmitting = false;

                    falconTrails.Enqueue(newNozzle);

                    falconTrails.Peek().IsEmitting = true;
                }
                else
                {
                    // Stopping: the live segment stops adding points and goes to the back; its
                    // existing points keep moving until they die.
                    FalconTrailSegment oldNozzle = falconTrails.Dequeue();
                    oldNozzle.IsEmitting = false;

                    falconTrails.Enqueue(oldNozzle);
                }
            }

            // Refresh the first render's alpha.
            if (emitThisFrame && (throttleChanged || emissionChanged))
            {
                var nozzle = falconTrails.Peek();
                // The gradient is refreshed only when throttle or emission changed, not every
                // frame.
                var trailAlpha = Maths.Remap(0.5f, 1.0f, MinAlpha, MaxAlpha, Throttle);

                var colorGradient = nozzle.GetColorGradient();
                var alphaKeys = colorGradient.alphaKeys;
                // Needs the prefab's gradient to have at least two alpha keys; index 1 is the one
                // overwritten.
                alphaKeys[1].alpha = trailAlpha;

                colorGradient.SetKeys(colorGradient.colorKeys, alphaKeys);

                // The gradient read from the LineRenderer is a copy, so the edited version must be
                // assigned back.
                nozzle.SetColorGradient(colorGradient);
            }

            wasEmitting = emitThisFrame;
            lastThrottle = Throttle;

            Vector3 emitterPosition = transform.position;
            Vector3 wind = Environment.Instance != null ? Environment.Instance.WindVelocityMS : Vector3.zero;
            int activePoints = 0;
            // For example, Throttle 0.5 gives MinEmitSpeed and Throttle 1 gives MaxEmitSpeed.
            float planeSpeed = Maths.Remap(0.5f, 1.0f, MinEmitSpeed, MaxEmitSpeed, Throttle);

            // Update the trail points.
            foreach (var nozzle in falconTrails)
            {
                // Points are thrown backwards along the emitter's local -Z axis.
                Vector3 velocity = transform.TransformDirection(Vector3.back * planeSpeed);

                // Non-emitting segments ignore the velocity, because only newly added points take
                // it.
                nozzle.Update(emitterPosition, velocity, wind, Time.deltaTime);
                activePoints += nozzle.ActivePoints;
            }

            if (DestroyWhenFinished)
            {
                // activePoints sums the points of every segment, so destruction waits until the
                // last fading trail has died.
                if (activePoints == 0)
                {
                    Destroy(gameObject);
                }
            }
        }

        public void SetThrottles(float throttle, float afterburnThrottle)
        {
            Throttle = throttle;
            AfterburnThrottle = afterburnThrottle;
        }

        private void ShiftParticles(Vector3 offset)
        {
            foreach (var nozzle in falconTrails)
            {
                nozzle.ShiftParticles(offset);
            }
        }
    }
}
