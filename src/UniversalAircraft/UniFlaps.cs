using Falcon.Utilities;
using System.Collections.Generic;
using UnityEngine;
#nullable enable
namespace Falcon.UniversalAircraft
{
    /// <summary>
    /// Flap stages with index 0 always holding the neutral stage, which is inserted at
    /// construction. The AOA, drag and stall curves are keyed by flap angle.
    /// </summary>
    public class UniFlaps
    {
        private float flapSpeed = 30f;
        private List<FlapState> flapStates = new List<FlapState>();

        /// <summary>
        /// This is the current index in the <see cref="flapStates"/> list <br />
        /// When flaps are requested, it represents the index allowed by speed and nozzle angle <br />
        /// Otherwise it represents the neutral flap state index (0)
        /// </summary>
        private int activeFlapStateIndex;
        public bool IsOnNeutralState => activeFlapStateIndex == 0;
        public bool AreFlapsDown => activeFlapStateIndex != 0;

        public float Angle;

        public float AddedWingAOA;
        public float ExtraDrag;
        public float StallSpeedKt = 120;

        private InterpolatedCurve wingAOACurve = new InterpolatedCurve();
        private InterpolatedCurve dragCurve = new InterpolatedCurve();
        private InterpolatedCurve stallSpeedCurve = new InterpolatedCurve();

        public UniFlaps(float flapSpeed, List<FlapState> flapStates,  float cleanStallSpeedKt)
        {
            this.flapSpeed = flapSpeed;
            // A copy of the caller's list, with neutral inserted first; the caller's list (the
            // shared aircraft data) stays as it is.
            flapStates = new List<FlapState>(flapStates);
            this.flapStates = flapStates;
            var neutralFlaps = FlapState.GetNeutralState(cleanStallSpeedKt);
            flapStates.Insert(0, neutralFlaps);

            foreach (var state in flapStates)
            {
                wingAOACurve.AddPoint(state.Angle, state.AOABoost);
                dragCurve.AddPoint(state.Angle, state.Drag);
                stallSpeedCurve.AddPoint(state.Angle, state.StallSpeedKt);
            }
        }

        public void Update(float speedKIAS, float nozzleAngle, bool areFlapsRequested, float deltaTime)
        {
            // The stage index jumps to the allowed stage at once, while Angle eases at flapSpeed
            // degrees per second. The AOA, drag and stall outputs follow the current Angle, not
            // the target.
            activeFlapStateIndex = areFlapsRequested ? GetFlapStateForGivenSpeedAndNozzle(speedKIAS, nozzleAngle) : 0;
            var desiredFlapAngle = flapStates[activeFlapStateIndex].Angle;
            Angle = Mathf.MoveTowards(Angle, desiredFlapAngle, flapSpeed * deltaTime);
            AddedWingAOA = wingAOACurve.Sample(Angle);
            ExtraDrag = dragCurve.Sample(Angle);
            StallSpeedKt = stallSpeedCurve.Sample(Angle);
        }

        public string GetActiveFlapStateName()
        {
            return flapStates[activeFlapStateIndex].Name;
        }

        /// <summary>
        /// This index is the index of the active <see cref="FlapState"/> in <see cref="flapStates"/>
        /// </summary>
        public int GetActiveFlapIndex()
        {
            return activeFlapStateIndex;
        }

        /// <summary>
        /// The search runs from the last stage down and returns the highest index whose speed limit
        /// and nozzle minimum are both met. If none qualifies, it falls back to 0 (neutral).
        /// </summary>
        private int GetFlapStateForGivenSpeedAndNozzle(float speedKIAS, float nozzleAngle)
        {
            var activeIndex = 0;
            for(int i = flapStates.Count - 1; i >= 0; i--)
            {
                var flap = flapStates[i];
                if (speedKIAS <= flap.MaxSpeedKt && nozzleAngle >= flap.MinNozzleAngle)
                {
                    activeIndex = i;
                    break;
                }
            }
            return activeIndex;
        }
    }
}
