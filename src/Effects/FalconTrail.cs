/*
 * Emits trail points from this object's position into a fixed pool of line segments, applying emit
 * velocity and wind each frame. Awake builds maxSegments FalconTrailSegment objects around
 * instances of linePrefab and subscribes to floating-origin shifts. Update advances every segment
 * and can destroy the object once no points remain. While emitting, the segment at the front of
 * the queue receives new points, and toggling emission rotates the queue so a stopped segment
 * fades while the next one starts.
 */
using System;
using System.Collections.Generic;
using Falcon.World;
using Falcon.Utilities;
using UnityEngine;
using Random = UnityEngine.Random;
using Environment = Falcon.World.Environment;

namespace Falcon.Effects
{
    public class FalconTrail : MonoBehaviour
    {
        [SerializeField] private float minDistance = 15.0f;
        [SerializeField] private int maxSegments = 1;
        [SerializeField] private int maxPointsPerSegment = 100;
        [SerializeField] private bool affectedByWind = true;
        [SerializeField] private bool emitOnStart = true;

        [Header("Configuration")]
        [SerializeField] private LineRenderer linePrefab;
        [SerializeField] private FalconTrailPointParams pointParameters;
        [Tooltip("When this is true, the points of all trails expiring will automatically delete the trail. ")]
        public bool DestroyWhenFinished = false;


        [Header("Runtime")]
        [Tooltip("Local velocity to be added to the trail points as they are emitted.")]
        public Vector3 EmitVelocity = Vector3.zero;
        private bool isEmitting;
        
        private Queue<FalconTrailSegment> falconTrails;
        private Environment environment;

        private void Awake()
        {
            falconTrails = new Queue<FalconTrailSegment>(maxSegments);
            for (int i = 0; i < maxSegments; i++)
            {
                LineRenderer segment = Instantiate(linePrefab, transform, false);
                falconTrails.Enqueue(new FalconTrailSegment(segment, pointParameters, minDistance, maxPointsPerSegment));
            }

            if (emitOnStart)
            {
                SetEmitting(true);
            }

            // Each floating-origin shift offset is forwarded to every segment, and the
            // subscription is removed in OnDestroy.
            FloatingOrigin.OnOriginShiftFinished += ShiftParticles;
        }

        private void Start()
        {
            environment = SingletonMonobehaviour<Environment>.Instance;
        }

        private void OnDestroy()
        {
            FloatingOrigin.OnOriginShiftFinished -= ShiftParticles;
        }

        public void Update()
        {
            Vector3 position = transform.position;
            Vector3 windVelocity = affectedByWind && environment != null ? environment.WindVelocityMS : Vector3.zero;

            int activePointCount = 0;

            foreach(FalconTrailSegment segment in falconTrails)
            {
                // EmitVelocity is local, so it is turned into world space with the object's
                // current rotation.
                Vector3 worldStartSpeed = transform.TransformDirection(EmitVelocity);

                segment.Update(position, worldStartSpeed, windVelocity, Time.deltaTime);
                activePointCount += segment.ActivePoints;
            }

            // Counts points across all segments, so destruction waits until the last one has
            // expired.
            if (DestroyWhenFinished && activePointCount == 0) Destroy(gameObject);
        }

        public void SetEmitting(bool emitting)
        {
            if (isEmitting == emitting)
            {
                return;
            }

            isEmitting = emitting;

            // Needs at least one segment, since Queue.Dequeue throws on an empty queue. Trace with
            // A, B, C: turning on stops A, queues it last and starts B. Turning off then stops B
            // and queues it last, leaving C at the front for the next start.
            if(isEmitting)
            {
                FalconTrailSegment first = falconTrails.Dequeue();
                first.IsEmitting = false;
                falconTrails.Enqueue(first);
                falconTrails.Peek().IsEmitting = true;
            }
            else
            {
                FalconTrailSegment first = falconTrails.Dequeue();
                first.IsEmitting = false;
                falconTrails.Enqueue(first);
            }
        }

        private void ShiftParticles(Vector3 offset)
        {
            foreach (FalconTrailSegment segment in falconTrails)
            {
                segment.ShiftParticles(offset);
            }
        }
    }
}
