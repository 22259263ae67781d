/*
 * Holds a target's detectability data and turns it into a value for each kind of sensor.
 * InitializeData copies the radar and infrared points into interpolated curves keyed by view
 * angle, so it must run before GetRadar or GetInfrared return useful values. The engine and radar
 * flags are set from outside and scale the infrared and radiation results at call time.
 */
using Falcon.Utilities;
using System.Collections.Generic;
using UnityEngine;

namespace Falcon.Targeting
{
    [System.Serializable]
    public class SignaturePoint
    {
        public float Angle;
        public float Signature = 1f;

        public SignaturePoint(float angle, float signature)
        {
            Angle = angle;
            Signature = signature;
        }
    }

    [System.Serializable]
    public class SignatureData
    {
        public float Radiation;
        public float RadiationFOV = 360f;
        public List<SignaturePoint> Infrared = new();
        public List<SignaturePoint> Radar = new();
        public float Visual = 1f;
    }

    [System.Serializable]
    public class Signature
    {
        public SignatureData Data;
        public InterpolatedCurve RCSCurve { get; private set; } = new InterpolatedCurve();
        public InterpolatedCurve IRCurve { get; private set; } = new InterpolatedCurve();
        [Range(0f, 1f)] public float EngineThrottle;
        public bool IsEngineRunning;
        public bool IsEngineAfterburning;
        public bool IsRadarEmitting;
        public bool IsRadarBlasting;

        public void InitializeData(SignatureData data)
        {
            Data = data;

            // Cleared first, so reinitializing replaces the old points instead of adding to them.
            RCSCurve.Clear();
            foreach (SignaturePoint point in Data.Radar)
            {
                RCSCurve.AddPoint(point.Angle, point.Signature);
            }

            IRCurve.Clear();
            foreach (SignaturePoint point in Data.Infrared)
            {
                IRCurve.AddPoint(point.Angle, point.Signature);
            }
        }

        public bool IsRadiationOmnidirectional => Data.RadiationFOV > 359f;


        public float GetInfrared(float viewAngle)
        {
            float d = IRCurve.Sample(viewAngle);
            // Example: curve value 1, engine running, throttle 0.5 and no afterburner give 1 × 1 ×
            // 0.9 × 1.35 = 1.215; with afterburner and a view angle over 120 degrees the last
            // factor becomes 2. A stopped engine cuts the result to a tenth.
            float engineScale = IsEngineRunning ? 1f : 0.1f;
            float throttleScale = Mathf.Lerp(0.8f, 1f, EngineThrottle);
            float abScale = IsEngineAfterburning && viewAngle > 120f ? 2f : 1.35f;
            return d * engineScale * throttleScale * abScale;
        }

        public float GetRadiation(float viewAngle)
        {
            // Zero whenever the radar is not emitting; blasting raises it by half.
            float radar = Data.Radiation * (IsRadarEmitting ? 1f : 0f) * (IsRadarBlasting ? 1.5f : 1f);
            float fovScale = 1f;

            if (Data.RadiationFOV < 359f)
            {
                float fov = Data.RadiationFOV * 0.5f;
                // Full emission up to half the half-FOV off the axis.
                float outOfRange = Mathf.Max(0f, fov * 0.5f);
                // Emission fades linearly to zero at 1.5 times the half-FOV or 180 degrees,
                // whichever is smaller.
                float farOutOfRange = Mathf.Min(fov * 1.5f, 180f);
                // Example: a RadiationFOV of 60 gives full strength up to 15 degrees and zero at
                // 45, so a view angle of 30 gives half.
                fovScale = Maths.Remap(outOfRange, farOutOfRange, 1f, 0f, viewAngle);
            }

            return radar * fovScale;
        }

        public float GetRadar(float viewAngle)
        {
            float d = RCSCurve.Sample(viewAngle);
            return d;
        }

        public float GetVisual()
        {
            return Data.Visual;
        }
    }
}
