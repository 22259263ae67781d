using System;
using Falcon.Utilities;
using UnityEngine;

namespace Falcon.Game2.Airfields
{
    /// <summary>
    /// Runway placed in the world. It passes its size to its markings, builds its name from its
    /// heading, and supplies line-up points in world space.
    /// </summary>
    public class Runway : MonoBehaviour
    {
        #region Public Fields
        /// <summary>
        /// Holds "36" until InitializeRunway runs. After that it is rebuilt from the heading.
        /// </summary>
        public string RunwayName { get; private set; } = "36";
        public bool IsInitialized { get; private set; } = false;
        public RunwayDigit Suffix = RunwayDigit.Blank;

        [Header("Markings")] 
        public RunwayMarkings Markings;
        #endregion
        #region Unity Events
        [Header("Size")] 
        [Range(300f, 3_000f)] 
        public float RunwayLength = 1200f;

        [Range(18f, 90f)] 
        public float RunwayWidth = 30f;

        [Header("Line Up Points")] 
        public float LineUpDistance = 100f;

        public float LineUpOffset = 25f;

        [Range(0f, 1f)] 
        public float LineUpWidth = 0.2f;

        #endregion
        #region Public Methods
        public void InitializeRunway()
        {
            // Size is copied into the markings before they build, so the markings always use this
            // runway's length and width.
            if(Markings != null)
            {
                Markings.RunwayLength = RunwayLength;
                Markings.RunwayWidth = RunwayWidth;
                Markings.InitializeMarkings();
            }

            // The name uses whole tens of degrees, like the markings, so a heading of 270 gives
            // "27" and 5 gives "36". A non-blank suffix is appended as its enum name.
            var heading = Mathf.RoundToInt(transform.eulerAngles.y) / 10;
            if (heading == 0) heading = 36;
            var letter = Suffix == RunwayDigit.Blank ? "" : Suffix.ToString();

            RunwayName = $"{heading:00}{letter}";

            IsInitialized = true;
        }

        /// <summary>
        /// Points alternate left and right of the centerline, starting on the left, and step back
        /// by spacing each time. With width 30, LineUpWidth 0.2, distance 100, offset 25 and
        /// spacing 25, three points give local (-6,0,125), (6,0,100) and (-6,0,75).
        /// </summary>
        public Vector3[] GetMultipleLineUpPoints(int count, float spacing)
        {
            var arr = new Vector3[count];

            for (var i = 0; i < count; i++)
            {
                var dir = i % 2 == 0 ? -1 : 1;
                var lp = new Vector3(RunwayWidth * LineUpWidth * dir, 0, LineUpDistance - spacing * i + LineUpOffset);
                arr[i] = transform.TransformPoint(lp);
            }

            return arr;
        }

        public Vector3[] GetMultipleLineUpPoints(int count) => GetMultipleLineUpPoints(count, LineUpDistance / count);

        /// <summary>
        /// Point on the centerline at the same forward distance as the first line-up point.
        /// </summary>
        public Vector3 GetCenterlinePoint()
        {
            var lp = new Vector3(0, 0, LineUpDistance + LineUpOffset);
            return transform.TransformPoint(lp);
        }
        #endregion
    }
}
