/*
 * Turns one part's flight inputs into a rotation of its Transform. The constructor builds
 * interpolated curves from the part data. Angle curves map the pitch, yaw, roll, nozzle and brake
 * inputs to degrees, and these are summed with the flap term. Speed curves map airspeed to
 * multipliers that are applied to that sum. Update must run every frame with deltaTime: it smooths
 * the angle on every call, but writes the rotation at most once per 0.05 seconds, as an offset
 * from the part's rotation at construction.
 */
using Falcon.Utilities;
using System.Collections.Generic;
using UnityEngine;
#nullable enable

namespace Falcon.UniversalAircraft
{
    [System.Diagnostics.DebuggerDisplay("{Name}, Angle: {angle}")]
    public class UniAnimatedPart
    {
        public string Name = "";
        public Transform? Part;

        public float Speed = 5f;
        public float FlapInfluence;

        private InterpolatedCurve pitchAngleCurve;
        private InterpolatedCurve yawAngleCurve;
        private InterpolatedCurve rollAngleCurve;
        private InterpolatedCurve nozzleAngleCurve;
        private InterpolatedCurve brakeAngleCurve;

        private InterpolatedCurve pitchSpeedCurve;
        private InterpolatedCurve yawSpeedCurve;
        private InterpolatedCurve rollSpeedCurve;

        /// <summary>
        /// Smoothed angle in degrees. It carries over between calls, so the smoothing continues
        /// across frames when nothing is written to the Transform.
        /// </summary>
        private float angle;
        private Quaternion partStartRotation = Quaternion.identity;
        private Vector3 localRotationAxis = Vector3.right;
        /// <summary>
        /// Counts down by deltaTime. The Transform is written only once it reaches 0, and it is
        /// then reset to UpdateRate, so writes happen at about 20 per second at most.
        /// </summary>
        private float updateCooldown;
        private const float UpdateRate = .05f;

        public UniAnimatedPart(AnimatedPartProperties partData, Transform part)
        {
            Name = partData.Name;
            Speed = partData.Speed;
            Part = part;
            // The animation is applied as partStartRotation * AngleAxis(angle), so an angle of 0
            // always restores the part's pose from construction time.
            partStartRotation = part.localRotation;
            localRotationAxis = partData.RotationAxis.ToVector3();
            FlapInfluence = partData.FlapInfluence;

            pitchAngleCurve = InitializeAngleCurve(partData.AngleByPitch);
            yawAngleCurve = InitializeAngleCurve(partData.AngleByYaw);
            rollAngleCurve = InitializeAngleCurve(partData.AngleByRoll);
            nozzleAngleCurve = InitializeAngleCurve(partData.AngleByNozzle);
            brakeAngleCurve = InitializeAngleCurve(partData.AngleByBrake);

            pitchSpeedCurve = InitializeSpeedCurve(partData.PitchBySpeed);
            yawSpeedCurve = InitializeSpeedCurve(partData.YawBySpeed);
            rollSpeedCurve = InitializeSpeedCurve(partData.RollBySpeed);
        }

        /// <summary>
        /// Each (Control, Degrees) entry becomes one curve point, with the input on x and degrees
        /// on y.
        /// </summary>
        private InterpolatedCurve InitializeAngleCurve(List<PartAngleProperties> partAngles)
        {
            workingPoints.Clear();
            foreach (var angle in partAngles)
            {
                workingPoints.Add(new Vector2(angle.Control, angle.Degrees));
            }
            return new InterpolatedCurve(workingPoints);
        }
        /// <summary>
        /// Points are (knots, multiplier). An empty list becomes the single point (0, 1), so this
        /// curve is never built from no points.
        /// </summary>
        private InterpolatedCurve InitializeSpeedCurve(List<PartSpeedProperties> speedControls)
        {
            workingPoints.Clear();
            if (speedControls.Count == 0)
            {
                workingPoints.Add(new Vector2(0, 1));
            }
            else
            {
                foreach (var spd in speedControls)
                {
                    workingPoints.Add(new Vector2(spd.Knots, spd.Control));
                }
            }
           
            return new InterpolatedCurve(workingPoints);
        }

        /// <summary>
        /// Scratch list shared by every instance and cleared at the start of each Initialize call,
        /// so parts have to be constructed one at a time.
        /// </summary>
        private static List<Vector2> workingPoints = new List<Vector2>();

        public void Update(Controls.FlightInput flightControls, float flapAngle, float speedKIAS, float brakeState, bool isWeightOnWheels, float deltaTime)
        {
            updateCooldown -= deltaTime;
            var partAngle = 0f;
            partAngle += pitchAngleCurve.Sample(flightControls.Pitch);
            partAngle += yawAngleCurve.Sample(flightControls.Yaw);
            partAngle += rollAngleCurve.Sample(flightControls.Roll);
            partAngle += nozzleAngleCurve.Sample(flightControls.NozzleAnalog);
            partAngle += flapAngle * FlapInfluence;

            // On the ground, Maths.Remap(50, 60, 0, 1, speedKIAS) maps the 50–60 KIAS band onto
            // 0–1 and scales the brake input before the brake curve is sampled. In the air the
            // brake state is used as given.
            var accountForWeightOnWheels = isWeightOnWheels ? Utilities.Maths.Remap(50, 60, 0, 1, speedKIAS) : 1f;
            partAngle += brakeAngleCurve.Sample(brakeState * accountForWeightOnWheels);

            // The speed multipliers scale the whole sum, including the flap and brake terms. For
            // example, a sum of 10° with a pitch multiplier of 0.5 and yaw and roll multipliers of
            // 1 gives 5°.
            partAngle *= pitchSpeedCurve.Sample(speedKIAS);
            partAngle *= yawSpeedCurve.Sample(speedKIAS);
            partAngle *= rollSpeedCurve.Sample(speedKIAS);
            // The smoothing runs on every call whatever the cooldown, so the angle keeps moving
            // toward partAngle at the rate set by Speed even between writes.
            angle = SmoothDamp.Move(angle, partAngle, Speed, deltaTime);
            if (updateCooldown <= 0)
            {
                var rotation = Quaternion.AngleAxis(angle, localRotationAxis);
                // Part is always set by the constructor from a non-null parameter, which is what
                // the null-forgiving operator relies on.
                Part!.localRotation = partStartRotation * rotation;
                updateCooldown = UpdateRate;
            }
        }
    }
}
