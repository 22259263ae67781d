using UnityEngine;

namespace Falcon.UniversalAircraft
{
    public class UniAircraftDamage
    {
        public float MainWingXOffset { get; private set; }

        float wingSpan = 10f;

        // Effectiveness of controls, between 0 (completely dead) and 1 (fully functional)
        float pitchControl = 1;
        float yawControl = 1;
        float rollControl = 1;
        float rcsControl = 1;

        // Remaining area on each main wing, vertical tail
        float leftWingArea = 10;
        float rightWingArea = 10;
        float verticalWingArea = 10;

        // Max wing area, for damage percentages
        float fullRightWingArea = 10;
        float fullLeftWingArea = 10;
        float fullVerticalWingArea = 10;

        // Total area of the main wings (flaps + ailerons), clamped at 0
        public float MainWingArea
        {
            get { return leftWingArea + rightWingArea; }
        }

        // Total area of the vertical tail (rudder), clamped at 0
        public float VerticalWingArea
        {
            get { return verticalWingArea; }
        }

        // Effectiveness of each control axis, between 0 (fully damaged) and 1 (fully operational).
        // Based on the damaged areas of the wings that control the aircraft, OR the damage to the control surfaces themselves.
        public float PitchAuthority
        {
            // Pitch authority is the weaker of the control-surface health and the average main
            // wing health, so either kind of damage alone can limit it.
            get { return Mathf.Min(pitchControl, GetMainWingStatusNormalized()); }
        }

        public float YawAuthority
        {
            // Yaw works the same way, but uses the vertical tail instead of the main wings.
            get { return Mathf.Min(yawControl, GetVerticalWingStatusNormalized()); }
        }

        public float RollAuthority
        {
            // Roll depends only on control damage. Wing area loss does not reduce it.
            get { return rollControl; }
        }

        /// <summary>
        /// The horizontal area is split evenly between the two main wings, so an area of 20 gives
        /// 10 per side. Each full value is kept so that remaining area can later be turned into a
        /// 0-1 fraction.
        /// </summary>
        public UniAircraftDamage(float horizontalWingArea, float verticalWingArea, float wingSpan)
        {
            fullVerticalWingArea = verticalWingArea;
            fullLeftWingArea = fullRightWingArea = horizontalWingArea / 2f;

            leftWingArea = fullLeftWingArea;
            rightWingArea = fullRightWingArea;
            this.verticalWingArea = fullVerticalWingArea;

            this.wingSpan = wingSpan;
        }

        // Apply damage to the wings, causing Yaw and Pitch to be reduced
        public void ApplyWingDamage(WingDamageLocations location, float area)
        {
            // Area is floored at 0, so repeated hits can never make a side negative. Only the main
            // wings move the lift offset; tail damage and the None location leave it unchanged.
            switch (location)
            {
                case WingDamageLocations.WingLeft:
                    leftWingArea = Mathf.Max(leftWingArea - area, 0);
                    UpdateMainWingOffset();
                    break;
                case WingDamageLocations.WingRight:
                    rightWingArea = Mathf.Max(rightWingArea - area, 0);
                    UpdateMainWingOffset();
                    break;
                case WingDamageLocations.StabilizerVertical:
                    verticalWingArea = Mathf.Max(verticalWingArea - area, 0);
                    break;
            }
        }

        // Apply damage to the control surfaces, causing their respective axes to be weaker on that side.
        // Control damage is separate from wing damage, causing one part (controls) to be separate from another (wings) but possess potentially equivalent damage
        public void ApplyControlDamage(ControlDamageLocations location, float controlDamage)
        {
            // Damage is subtracted and clamped to 0-1, so a negative value repairs the control,
            // but never above 1. RCS effectiveness is tracked here but feeds none of the authority
            // properties.
            switch (location)
            {
                case ControlDamageLocations.Pitch:
                    pitchControl = Mathf.Clamp01(pitchControl - controlDamage);
                    break;
                case ControlDamageLocations.Yaw:
                    yawControl = Mathf.Clamp01(yawControl - controlDamage);
                    break;
                case ControlDamageLocations.Roll:
                    rollControl = Mathf.Clamp01(rollControl - controlDamage);
                    break;
                case ControlDamageLocations.RCS:
                    rcsControl = Mathf.Clamp01(rcsControl - controlDamage);
                    break;
                default:
                    break;
            }
        }

        // Returns 0-1 representing wing damage to the main wings
        public float LeftWingNormalized
        {
            get { return leftWingArea / fullLeftWingArea; }
        }

        public float RightWingNormalized
        {
            get { return rightWingArea / fullRightWingArea; }
        }

        // Returns 0-1 representing overall wing damage to the main wings
        public float GetMainWingStatusNormalized()
        {
            // Averaging the two sides means that losing one whole wing gives 0.5, not 0.
            return (LeftWingNormalized + RightWingNormalized) / 2f;
        }

        // Returns 0-1 representing overall wing damage to the main wings, where 0 = undamaged, 1 = destroyed
        public float GetMainWingDamageNormalized()
        {
            float ret = (LeftWingNormalized + RightWingNormalized) / 2f;
            return 1f - ret;
        }

        // Updates the lateral offset of the main wing lift from the imbalance between the left and right wing areas
        void UpdateMainWingOffset()
        {
            // The offset is positive when the left wing has lost more area than the right. For
            // example, left 0.5 and right 1.0 with a 9 m span gives 0.5 * 3 = 1.5.
            float clampedOffset = -LeftWingNormalized + RightWingNormalized;
            MainWingXOffset = clampedOffset * (wingSpan / 3f);
        }

        // Returns 0-1 representing the current status of the vertical tail, where 1 = undamaged
        public float GetVerticalWingStatusNormalized()
        {
            return verticalWingArea / fullVerticalWingArea;
        }

        // Returns 0-1 representing overall wing damage to the vertical tail, where 0 = undamaged, 1 = destroyed
        public float GetVerticalWingDamageNormalized()
        {
            // This is the complement of GetVerticalWingStatusNormalized: half the tail area left
            // gives 0.5 on both.
            return 1f - (verticalWingArea / fullVerticalWingArea);
        }
    }
}
