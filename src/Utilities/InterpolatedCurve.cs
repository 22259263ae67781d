/*
 * A piecewise-linear lookup table of (x, y) points. It can be filled from Vector2 lists,
 * AnimationCurve keys, tuples or one point at a time, and is then sampled by x.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Falcon.Utilities
{
    public class InterpolatedCurve
    {
        public bool HasPoints
        {
            get { return Points.Count > 0; }
        }
        public List<(float x, float y)> Points = new List<(float x, float y)>();

        public InterpolatedCurve()
        { }

        public InterpolatedCurve(List<Vector2> values)
        {
            foreach (var val in values)
            {
                Points.Add((val.x, val.y));
            }
        }

        public InterpolatedCurve(AnimationCurve curve)
        {
            // Only key times and values are copied and tangents are dropped, so sampling is linear
            // between keys and does not follow the curve's shape.
            foreach (Keyframe keyframe in curve.keys)
            {
                Points.Add((keyframe.time, keyframe.value));
            }
        }

        public InterpolatedCurve(IEnumerable<(float, float)> points)
        {
            Points.AddRange(points);
        }

        public void AddPoint(float x, float y)
        {
            Points.Add((x, y));
        }

        public void Clear()
        {
            Points.Clear();
        }

        public float Sample(float x)
        {
            if (Points.Count == 0)
            {
                return 0.0f;
            }

            // Outside the covered range the end values are held. For example, points (0,1) and
            // (10,5) sample 1 at x = -3 and 5 at x = 12.
            if (x <= Points[0].x)
            {
                return Points[0].y;
            }

            if (x >= Points[Points.Count - 1].x)
            {
                return Points[Points.Count - 1].y;
            }

            // Points are scanned in list order, so they must be sorted by ascending x; the first
            // segment with x in [xi, xi+1) is interpolated.
            for (int i = 0; i < Points.Count - 1; i++)
            {
                if (Points[i].x <= x && Points[i + 1].x > x)
                {
                    return Maths.Remap(Points[i].x, Points[i + 1].x, Points[i].y, Points[i + 1].y, x);
                }
            }

            // Reached only when no segment brackets x, for example when the points are unsorted.
            return 0.0f;
        }
    }
}
