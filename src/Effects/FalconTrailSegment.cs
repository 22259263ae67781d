/*
 * Maintains one trail as a list of FalconTrailPoint, newest at index 0 and oldest at the end, and
 * mirrors the list into a LineRenderer. While emitting, it adds a point whenever the emitter has
 * moved far enough and keeps the newest point pinned to the emitter. It removes the oldest point
 * once that point dies. The line's width follows the age of the oldest point. FalconTrailEngine
 * calls Update every frame and turns IsEmitting on and off as it rotates segments.
 */
using Falcon.Utilities;
using System.Collections.Generic;
using UnityEngine;

namespace Falcon.Effects
{
    public class FalconTrailSegment
    {
        public bool IsEmitting
        {
            get { return isEmitting; }

            set
            {
                // Repeated sets are ignored, so the points are cleared only when a segment changes
                // from off to on.
                if (value == isEmitting) return;
                isEmitting = value;
                // A segment that starts emitting drops whatever trail it still held, so it begins
                // fresh at the nozzle.
                if (isEmitting) points.Clear();
            }
        }

        public int ActivePoints { get { return points.Count; } }

        /// <summary>
        /// Index 0 is the newest point, because AddPoint inserts at the front.
        /// </summary>
        private List<FalconTrailPoint> points = new List<FalconTrailPoint>();

        private FalconTrailPoint FirstPoint { get { return points[0]; } }

        private FalconTrailPoint SecondPoint { get { return points[1]; } }

        /// <summary>
        /// Oldest point; it is the first to die and the one whose age sets the width.
        /// </summary>
        private FalconTrailPoint LastPoint { get { return points[points.Count - 1]; } }

        private LineRenderer line;
        private Vector3[] positions;
        private bool isEmitting = false;

        private float minDistance = 15.0f;
        private float startWidth = 1.0f;

        private FalconTrailPointParams pointParams;

        public FalconTrailSegment(LineRenderer line, FalconTrailPointParams pointParams, float minDistance, int maxPoints)
        {
            this.line = line;
            this.pointParams = pointParams;
            // Each segment draws its own random seed so that the noise of separate trails differs.
            this.pointParams.Seed = UnityEngine.Random.Range(0.0f, 1000.0f);
            this.minDistance = minDistance;

            // Buffer for LineRenderer.SetPositions, sized from maxPoints and grown in Update when
            // needed.
            positions = new Vector3[maxPoints];

            // The prefab's width multiplier is kept as the full width that the age scaling works
            // from.
            startWidth = this.line.widthMultiplier;
        }

        public void Update(Vector3 position, Vector3 velocity, Vector3 wind, float deltaTime)
        {
            bool valuesChanged = false;

            if (isEmitting) 
            {
                // The first and second points are always added; after that, spacing is measured to
                // the second point, because the first one is moved onto the emitter each frame.
                if (points.Count == 0)
                {
                    AddPoint(position, velocity);
                    valuesChanged = true;
                }
                else if (points.Count == 1 && Maths.IsDistanceFurtherThan(position, FirstPoint.Position, minDistance))
                {
                    AddPoint(position, velocity);
                    valuesChanged = true;
                }
                else if (points.Count > 1 && Maths.IsDistanceFurtherThan(position, SecondPoint.Position, minDistance))
                {
                    valuesChanged = true;
                    AddPoint(position, velocity);
                }
            }

            // Only one dead point is removed per call, the oldest.
            if (points.Count > 0 && LastPoint.IsDead)
            {
                RemoveLastPoint();
                valuesChanged = true;
            }

            // When the buffer overflows it doubles past the current count, for example 301 points
            // into a 300 buffer gives 602.
            if (positions.Length < points.Count)
            {
                positions = new Vector3[points.Count*2];
                valuesChanged = true;

                Debug.LogWarning(string.Format("{0}: FalconTrailSegment point array resized to {1}",
                  line.name,
                  positions.Length));
            }

            for (int i = 0; i < points.Count; i++)
            {
                // With more than one point while emitting, the newest point sticks to the nozzle
                // so that the line reaches it; all other points drift.
                if (i == 0 && points.Count > 1 && isEmitting) points[i].Position = position;
                else points[i].UpdatePosition(wind, deltaTime);
                positions[i] = points[i].Position;
                valuesChanged = true;
            }
            // The width grows with the oldest point's age: with a TimeToLive of 4 s and an oldest
            // point 1 s old, the multiplier is 0.25 of startWidth.
            if (points.Count > 0) line.widthMultiplier = LastPoint.TimeSinceStart / pointParams.TimeToLive * startWidth;

            // Any existing point sets valuesChanged in the loop, so the line is rewritten every
            // frame while points remain. It is also rewritten on the frame the last point is
            // removed, so positionCount drops to 0.
            if (valuesChanged)
            {
                line.positionCount = points.Count;
                line.SetPositions(positions);
            }
        }

        public void ShiftParticles(Vector3 offset)
        {
            foreach (var p in points)
            {
                p.Position += offset;
            }
            // The cached buffer is shifted too, so it matches the points before the line is
            // rewritten.
            for (int i = 0; i < points.Count; i++)
            {
                positions[i] += offset;
            }

            line.positionCount = points.Count;
            line.SetPositions(positions);
        }

        public Gradient GetColorGradient()
        {
            return line.colorGradient;
        }

        public void SetColorGradient(Gradient gradient)
        {
            line.colorGradient = gradient;
        }

        private void AddPoint(Vector3 position, Vector3 velocity)
        {
            // The point takes the emitter's velocity and this segment's parameters at the moment
            // it is created.
            points.Insert(0, new FalconTrailPoint(position, velocity, pointParams));
        }

        private void RemoveLastPoint()
        {
            points.RemoveAt(points.Count - 1);
        }
    }
}
