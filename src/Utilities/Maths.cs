/*
 * Static numeric helpers for averaging, squared-distance tests, tolerance comparisons, range
 * remapping, angle wrapping and snapping to steps; the methods share no state.
 */
using UnityEngine;

namespace Falcon.Utilities
{
    public static class Maths
    {
        //====================================================================================================================

        public static Vector3 AveragePosition(Vector3 total, int count)
        {
            // A count of zero or less returns the sum unchanged instead of dividing; otherwise a
            // total of (6, 9, 3) with count 3 gives (2, 3, 1).
            if(count <= 0)
            {
                return total;
            }

            total.x /= count;
            total.y /= count;
            total.z /= count;

            return total;
        }

        //====================================================================================================================
        // Faster to use this to determine if a distance is within a set one as we avoid square root operation that is done
        // when using the Vector3.Distance method
        public static bool IsDistanceCloserThan(Vector3 a, Vector3 b, float distance)
        {
            // Both distance tests are strict, so a point exactly at the distance is neither closer
            // nor further.
            return (a - b).sqrMagnitude < (distance * distance) ;
        }

        public static bool IsDistanceFurtherThan(Vector3 a, Vector3 b, float distance)
        {
            return (a - b).sqrMagnitude > (distance * distance);
        }

        //====================================================================================================================

        public static bool IsNotEqual(this float a, float b)
        {
            // Mathf.Epsilon is the smallest positive float, so almost any difference counts as not
            // equal.
            return Mathf.Abs(a - b) > Mathf.Epsilon;
        }

        //====================================================================================================================

        public static bool ApproximatelyEqual(float a, float b)
        {
            // The 0.1 tolerance is inclusive here and strict in ApproxmiatelyNotEqual, so a
            // difference of exactly 0.1 counts as equal.
            return Mathf.Abs(a - b) <= 0.1f;
        }

        //====================================================================================================================

        public static bool ApproxmiatelyNotEqual(float a, float b)
        {
            return Mathf.Abs(a - b) > 0.1f;
        }

        //====================================================================================================================

        public static float Remap(float fromLow, float fromHigh, float toLow, float toHigh, float value)
        {
            // InverseLerp and Lerp both clamp, so input outside the from range maps to an end of
            // the to range; mapping 0..10 to 100..200, a value of 2.5 gives 0.25 and then 125.
            float fromMix = Mathf.InverseLerp(fromLow, fromHigh, value);
            return Mathf.Lerp(toLow, toHigh, fromMix);
        }

        public static Vector3 Remap(Vector3 fromLow, Vector3 fromHigh, Vector3 toLow, Vector3 toHigh, float value)
        {
            // One scalar value drives all three axes, each with its own ranges.
            return new Vector3(
                Remap(fromLow.x, fromHigh.x, toLow.x, toHigh.x, value),
                Remap(fromLow.y, fromHigh.y, toLow.y, toHigh.y, value),
                Remap(fromLow.z, fromHigh.z, toLow.z, toHigh.z, value));
        }


        //====================================================================================================================
        // Should result in an angle value in the range of -360 to 360
        public static float ClampAngle(float angle)
        {
            // Whole turns are removed until the angle lies within -360 to 360 inclusive; 725
            // becomes 365 and then 5, while 360 itself is kept.
            while (angle > 360)
                angle -= 360;
            while (angle < -360)
                angle += 360;
            return angle;
        }

        //====================================================================================================================

        public static int SnapInIncrements(this float value, int increments)
        {
            // Mathf.RoundToInt sends halves to the even number, so 17.4 in steps of 5 gives 15,
            // and 12.5 gives 10.
            return Mathf.RoundToInt(value / increments) * increments;
        }
    }
}
