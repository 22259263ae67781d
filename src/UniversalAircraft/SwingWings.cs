using UnityEngine;
using System.Collections.Generic;

namespace Falcon.UniversalAircraft
{
    /// <summary>
    /// Sweeps registered wing transforms about their own axes toward a desired angle at a limited
    /// rate. The target can follow airspeed.
    /// </summary>
    public class SwingWings
    {
        public float MaxSpeedKIAS = 700;
        public float MinSpeedKIAS = 400;
        public float SweepSpeed = 10f;

        public float MaxAngle = 50;

        /// <summary>
        /// 0 means unswept and 1 means MaxAngle.
        /// </summary>
        public float DesiredSweepNormalized = 0;

        public float SweepAngle { get; private set; }
        /// <summary>
        /// For example, 0.5 with a MaxAngle of 50 gives 25 degrees.
        /// </summary>
        public float DesiredSweep => DesiredSweepNormalized * MaxAngle;

        struct SwingWing
        {
            public Transform Transform;
            public Vector3 Axis;
        }

        List<SwingWing> wings = new List<SwingWing>();

        /// <summary>
        /// Property values replace the defaults. Parts whose Mesh name is not found are skipped.
        /// Wings are appended, so a second call registers duplicates.
        /// </summary>
        public void InitializeWithData(SwingWingProperties properties, Dictionary<string, Transform> subpartsByName)
        {
            SweepSpeed = properties.SwingSpeed;
            MaxAngle = properties.MaxAngle;
            MaxSpeedKIAS = properties.MaxKIAS;
            MinSpeedKIAS = properties.MinKIAS;

            // Add wing objects
            foreach(var part in properties.Parts)
            {
                if (subpartsByName.TryGetValue(part.Mesh, out var gameObject))
                    AddWing(gameObject, part.GetAxisVector());
            }
        }

        public void AddWing(Transform wingPart, Vector3 rotationAxis)
        {
            // Null transforms are ignored, so the list only holds real parts.
            if (wingPart == null)
                return;

            var w = new SwingWing();
            w.Transform = wingPart;
            w.Axis = rotationAxis;

            wings.Add(w);
        }        

        /// <summary>
        /// To be called in FixedUpdate()
        /// </summary>
        /// <param name="airspeedKnots">Sweep/Swing wings sweep position will auto-adjust according to airspeed</param>
        public void SetDesiredAutoSpeed(float airspeedKnots)
        {
            // Below MinSpeedKIAS gives 0 and above MaxSpeedKIAS gives 1. 550 knots between 400 and
            // 700 gives 0.5, which is 25 degrees at a MaxAngle of 50.
            DesiredSweepNormalized = Mathf.InverseLerp(MinSpeedKIAS, MaxSpeedKIAS, airspeedKnots);
        }

        /// <summary>
        /// To be called in FixedUpdate()
        /// </summary>
        /// <param name="deltaTime">Time.deltaTime</param>
        /// <param name="airspeedKnots">Sweep/Swing wings sweep position will auto-adjust according to airspeed</param>
        public void UpdateAutoSpeed(float deltaTime, float airspeedKnots)
        {
            SetDesiredAutoSpeed(airspeedKnots);
            Update(deltaTime);
        }

        /// <summary>
        /// To be called in FixedUpdate()
        /// SetDesiredAutoSpeed or UpdateAutoSpeed must be called separately if this is to be used.
        /// </summary>
        /// <param name="deltaTime">Time.deltaTime</param>
        public void Update(float deltaTime)
        {
            // SweepSpeed is in degrees per second. At 10 with a 0.02 s step, the wings move 0.2
            // degrees per step, so sweeping from 0 to 25 takes 2.5 s.
            SweepAngle = Mathf.MoveTowards(SweepAngle, DesiredSweep, SweepSpeed * deltaTime);

            foreach(var w in wings)
            {
                if (w.Transform == null)
                    return;

                Quaternion rot = Quaternion.AngleAxis(SweepAngle, w.Axis);
                // The local rotation is replaced outright, so the axis is in the parent's space
                // and any rest rotation on the part is lost.
                w.Transform.localRotation = rot;
            }
        }
    }
}
