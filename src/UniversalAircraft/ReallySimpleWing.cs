/*
 * Applies a simple lift and drag force to the parent Rigidbody on each physics step. It takes the
 * wing's velocity relative to the wind and derives a signed angle of attack in the wing's vertical
 * plane. That angle gives lift and drag coefficients, which are scaled by squared airspeed, area,
 * tuning multipliers and normalized air density.
 */
using Falcon.Constants;
using Falcon.Utilities;
using Falcon.World;
using UnityEngine;

namespace Falcon.UniversalAircraft
{
    public class ReallySimpleWing : MonoBehaviour
    {
        public Rigidbody Rigidbody { get; private set; }
        public float WingArea = 20;
        public float LiftPower = 1;
        public float DragPower = 5;
        public float CriticalAOA = 15;
        public float AngleOfAttack { get; private set; }
        public float AngleOfAttackAbs => Mathf.Abs(AngleOfAttack);
        public float LiftCoefficient { get; private set; }
        public float DragCoefficient { get; private set; }

        public float AngleOfAttackOffset;

        [Header("External Forces")]
        public float WindFactor = 1;
        [Header("Runtime modifiers")]
        public float LiftMultiplier = 1;
        public float DragMultiplier = 1;

        private void Awake()
        {
            Rigidbody = GetComponentInParent<Rigidbody>();
        }

        private void FixedUpdate()
        {
            // At 1 m/s or slower (squared speed at most 1), no force is applied.
            if(Rigidbody.velocity.sqrMagnitude <= 1)
            {
                return;
            }

            Environment environment = SingletonMonobehaviour<Environment>.Instance;
            Vector3 windVelocity = environment != null ? environment.WindVelocityMS : Vector3.zero;
            windVelocity *= WindFactor;

            // The floating origin offset is added back so density uses the true altitude.
            float airDensity = Falcon.Constants.Atmosphere.DensityAtAltitudeMetersNormalized(transform.position.y + FloatingOrigin.TotalOffset.y);
            Vector3 wingVelocity = Rigidbody.GetPointVelocity(transform.position) - windVelocity;
            Vector3 localWingVelocity = transform.InverseTransformVector(wingVelocity);

            // Dropping the spanwise part means sideways airflow changes neither the angle of
            // attack nor the force size.
            localWingVelocity.x = 0;
            // Angle is unsigned, so the sign comes from the vertical flow: local velocity
            // (0,-10,100) gives about +5.7 degrees.
            AngleOfAttack = Vector3.Angle(Vector3.forward, localWingVelocity) * -Mathf.Sign(localWingVelocity.y);
            AngleOfAttack += AngleOfAttackOffset;
            LiftCoefficient = GetBlendedLiftAtAOA(AngleOfAttack);
            DragCoefficient = GetFlatPlateDragAtAOA(AngleOfAttack);
            float lift = localWingVelocity.sqrMagnitude * LiftCoefficient * WingArea * LiftMultiplier * LiftPower * airDensity;
            float drag = localWingVelocity.sqrMagnitude * DragCoefficient * WingArea * DragMultiplier * DragPower * airDensity;

            // Lift is perpendicular to both the airflow and the wing span; drag opposes the
            // airflow.
            Vector3 liftDirection = Vector3.Cross(wingVelocity, transform.right).normalized;
            Vector3 liftForce = liftDirection * lift;
            Vector3 dragDirection = -wingVelocity.normalized;
            Vector3 dragForce = dragDirection * drag;

            Rigidbody.AddForceAtPosition(liftForce + dragForce, transform.position);
        }

        private float GetBlendedLiftAtAOA(float angleOfAttack)
        {
            float wingLift = GetWingLiftAtAOA(angleOfAttack);
            float flatPlateLift = GetFlatPlateLiftAtAOA(angleOfAttack);

            // Blends from wing lift toward flat-plate lift as |AOA| goes from CriticalAOA to twice
            // that.
            float remap = Maths.Remap(CriticalAOA, CriticalAOA * 2, wingLift, flatPlateLift, Mathf.Abs(angleOfAttack));

            return remap;
        }

        private float GetWingLiftAtAOA(float angleOfAttack)
        {
            // The angle is stretched by 90/CriticalAOA so the sine peaks at CriticalAOA: with a
            // CriticalAOA of 15, an AOA of 15 gives sin 90° = 1, and an AOA of 30 gives 0.
            return Mathf.Sin(angleOfAttack / (CriticalAOA / 90) * Mathf.Deg2Rad);
        }

        private static float GetFlatPlateLiftAtAOA(float angleOfAttack)
        {
            return Mathf.Sin(Maths.Remap(-180, 180, -Mathf.PI, Mathf.PI, angleOfAttack));
        }

        private static float GetFlatPlateDragAtAOA(float angleOfAttack)
        {
            // Squared sine of the angle: 0 at 0 degrees, 1 at 90 degrees.
            return Mathf.Pow(Mathf.Sin(Maths.Remap(-180, 180, -Mathf.PI, Mathf.PI, angleOfAttack)), 2);
        }
    }
}
