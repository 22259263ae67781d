/*
 * Proportional-integral-derivative controllers for steering axes and throttle. PIDValues is an
 * editor asset holding the gains. FlightPIDs builds six PID instances from it, can retune them in
 * place, and routes each Update call to one controller. Each PID keeps its own running integral
 * and last error, so a controller should be fed a single stream of samples, with each call
 * stepping it forward in time.
 */
using UnityEngine;

namespace Falcon.Utilities
{
    /// <summary>
    /// Proportional-integral-derivative controller on the error setPoint - actual. timeFrame is the
    /// step the integral and derivative are taken over; a step of zero or less only gives the
    /// proportional part.
    /// </summary>
    public class PID
    {
        /// <summary>
        /// Gains applied to the error, to its running integral and to its rate of change.
        /// </summary>
        private float pFactor;
        private float iFactor;
        private float dFactor;

        /// <summary>
        /// Accumulates error times time step and is never reset, so it keeps growing while an error
        /// persists.
        /// </summary>
        private float integral;
        private float lastError;
        /// <summary>
        /// False until the first stepped update, which marks lastError as valid.
        /// </summary>
        private bool hasLastError;

        //====================================================================================================================

        public PID(float p, float i, float d)
        {
            SetPidValues(p, i, d);
        }

        //====================================================================================================================

        /// <summary>
        /// Changes the gains only. The integral and the last error carry on, so retuning in flight
        /// does not kick the output.
        /// </summary>
        public void SetPidValues(float p, float i, float d)
        {
            pFactor = p;
            iFactor = i;
            dFactor = d;
        }

        //====================================================================================================================

        public float Update(float setPoint, float actual, float timeFrame)
        {
            // Worked example with p 1, i 0.5, d 0.1 and step 0.5: setpoint 10 and actual 8 give
            // error 2, integral 1, no derivative and output 2.5; then actual 9 gives error 1,
            // integral 1.5, derivative -2 and output 1 + 0.75 - 0.2 = 1.55.
            float error = setPoint - actual;

            if (timeFrame <= 0f)
            {
                // This early return leaves the integral and the last error untouched.
                return error * pFactor;
            }

            // Steps of zero or less return above, so the division below never divides by zero.
            integral += error * timeFrame;
            // The first update has no earlier error to compare with, so it adds no derivative.
            float derivative = hasLastError ? (error - lastError) / timeFrame : 0f;
            lastError = error;
            hasLastError = true;

            return error * pFactor + integral * iFactor + derivative * dFactor;
        }
    }

    /// <summary>
    /// Groups one controller per control channel; each property holds a separate PID, so channels
    /// never share integral or error state.
    /// </summary>
    public class FlightPIDs
    {
        public PID Pitch { get; private set; }
        public PID Yaw { get; private set; }
        public PID Roll { get; private set; }
        public PID WingsLevel { get; private set; }
        public PID Throttle { get; private set; }
        public PID FormationThrottle { get; private set; }

        //====================================================================================================================

        public FlightPIDs(PIDValues values)
        {
            // Each use of this constructor creates fresh controllers with zero integral.
            Pitch = new PID(values.pitchP, values.pitchI, values.pitchD);
            Yaw = new PID(values.yawP, values.yawI, values.yawD);
            Roll = new PID(values.rollP, values.rollI, values.rollD);
            // WingsLevel reuses the roll gains but is its own instance, so its integral stays
            // apart from Roll's.
            WingsLevel = new PID(values.rollP, values.rollI, values.rollD);
            Throttle = new PID(values.throttleP, values.throttleI, values.throttleD);
            FormationThrottle = new PID(values.formThrottleP, values.formThrottleI, values.formThrottleD);
        }

        //====================================================================================================================

        public void SetPIDs(PIDValues values)
        {
            // Only gains change here; every controller keeps its accumulated state, as
            // SetPidValues does.
            Pitch.SetPidValues(values.pitchP, values.pitchI, values.pitchD);
            Yaw.SetPidValues(values.yawP, values.yawI, values.yawD);
            Roll.SetPidValues(values.rollP, values.rollI, values.rollD);
            WingsLevel.SetPidValues(values.rollP, values.rollI, values.rollD);
            Throttle.SetPidValues(values.throttleP, values.throttleI, values.throttleD);
            FormationThrottle.SetPidValues(values.formThrottleP, values.formThrottleI, values.formThrottleD);
        }

        //====================================================================================================================

        public float UpdatePitch(float setPoint, float actual, float timeFrame)
        {
            return UpdatePID(Pitch, setPoint, actual, timeFrame);
        }

        //====================================================================================================================

        // yaw is negated to correct calculations
        public float UpdateYaw(float setPoint, float actual, float timeFrame)
        {
            // The output sign is flipped, so with positive yaw gains a positive error yields a
            // negative output.
            return -UpdatePID(Yaw, setPoint, actual, timeFrame);
        }

        //====================================================================================================================

        public float UpdateRoll(float setPoint, float actual, float timeFrame)
        {
            return UpdatePID(Roll, setPoint, actual, timeFrame);
        }

        //====================================================================================================================

        public float UpdateWingsLevel(float setPoint, float actual, float timeFrame)
        {
            return UpdatePID(WingsLevel, setPoint, actual, timeFrame);
        }

        //====================================================================================================================

        public float UpdateThrottle(float setPoint, float actual, float timeFrame)
        {
            return UpdatePID(Throttle, setPoint, actual, timeFrame);
        }

        //====================================================================================================================

        public float UpdateFormationThrottle(float setPoint, float actual, float timeFrame)
        {
            return UpdatePID(FormationThrottle, setPoint, actual, timeFrame);
        }

        //====================================================================================================================
        private float UpdatePID(PID pid, float setPoint, float actual, float timeFrame)
        {
            // Every channel method passes through here to the selected controller's Update.
            return pid.Update(setPoint, actual, timeFrame);
        }
    }

    [CreateAssetMenu(menuName = "Falcon/PIDValues", fileName = "New PIDValues")]
    public class PIDValues : ScriptableObject
    {
        [Header("Pitch")]
        public float pitchP = 1.0f;
        public float pitchI;
        public float pitchD;

        [Header("Yaw")]
        public float yawP = 1.0f;
        public float yawI;
        public float yawD;

        [Header("Roll")]
        public float rollP = 1.0f;
        public float rollI;
        public float rollD;

        [Header("Throttle")]
        public float throttleP = 1.0f;
        public float throttleI;
        public float throttleD;

        [Header("Formation Throttle")]
        public float formThrottleP = 1.0f;
        public float formThrottleI;
        public float formThrottleD;
    }
}
