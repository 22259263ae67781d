/*
 * Generates a runway's painted markings as a single procedural mesh and spawns runway-number
 * prefabs on top of it. A rebuild always runs Clear, UpdateMarkings and Apply in that order: from
 * Awake when AutoInitialize is set, every frame when LiveUpdate is set, or from
 * InitializeMarkings. UpdateMarkings places the lettering and then adds white quads for the width
 * markers, touchdown zone markers and centerline dashes that are enabled. All quads lie flat in
 * the runway's local XZ plane, with X across the runway and Z running along it from Z = 0.
 * MarkingQuad describes one rectangle; MarkingQuadSet spreads several of them into a row.
 */
using System;
using Falcon.Utilities;
using UnityEngine;

namespace Falcon.Game2.Airfields
{
    [RequireComponent(typeof(MeshFilter)), RequireComponent(typeof(MeshRenderer))]
    public class RunwayMarkings : ProceduralMesh
    {
        #region Unity Events
        [Range(300f, 3_000f)] 
        public float RunwayLength = 1_200f;

        [Range(18f, 90f)] 
        public float RunwayWidth = 30f;

        [Header("Centerlines")] 
        public bool UseCenterlines = true;

        /// <summary>
        /// Centerline dashes repeat every CenterlineLength + CenterlineGap metres along Z, starting
        /// at CenterlineStartOffset.
        /// </summary>
        public float CenterlineStartOffset = 80f;
        public float CenterlineWidth = 1f;
        public float CenterlineLength = 35f;
        public float CenterlineGap = 25f;

        [Header("Label")] 
        public bool UseLettering = true;

        public RunwayDigit Suffix = RunwayDigit.Blank;

        [Header("Threshold Markers")] 
        public bool UseThresholdMarkers = true;

        public float ThresholdSize = 1.8f;
        public float ThresholdGap = 1.5f;

        [Header("Width markers")] 
        public bool UseWidthMarkers = true;

        public float WidthGap = 1f;
        public float WidthSize = 1.5f;

        [Tooltip("Set the runway markings on awake. Used for debug.")]
        public bool AutoInitialize;

        [Tooltip("Update the markings per frame. VERY EXPENSIVE! DO NOT DO THIS AT RUNTIME!")]
        public bool LiveUpdate;

        /// <summary>
        /// Halves the number of centerline dashes using integer division.
        /// </summary>
        public bool StopHalfway;

        public RunwayLettering Lettering;
        private GameObject leftDigit;
        private GameObject rightDigit;
        private GameObject suffix;
        
        #endregion
        #region Unity Methods
        /// <summary>
        /// The base Awake runs first, then the markings are rebuilt if AutoInitialize is set.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            if (AutoInitialize)
            {
                Clear();
                UpdateMarkings();
                Apply();
            }
        }

        /// <summary>
        /// Places the two digits 4 m either side of the centerline at Z = dist, and the suffix 22 m
        /// closer to Z = 0. With width markers and a suffix, dist = 42 + 22 = 64, so the digits sit
        /// at Z 64 and the suffix at Z 42.
        /// </summary>
        private void SpawnLettering()
        {
            // round heading to the nearest degree
            var ang = Mathf.RoundToInt(transform.eulerAngles.y);

            var dist = UseWidthMarkers ? 42f : 16f; // offset letters accordingly
            dist += Suffix != RunwayDigit.Blank ? 22f : 0f; // make room for the suffix letter

            //destroy existing letters so we can reset them
            if (leftDigit != null)
                Destroy(leftDigit);

            leftDigit = Lettering.SpawnFirstRunwaDigitFromHeading(transform, ang);
            if (leftDigit != null)
                leftDigit.transform.localPosition = new Vector3(-4, 0, dist);

            if (rightDigit != null)
                Destroy(rightDigit);

            rightDigit = Lettering.SpawnSecondRunwayDigitFromHeading(transform, ang);
            if (rightDigit != null)
                rightDigit.transform.localPosition = new Vector3(+4, 0, dist);

            if (suffix != null)
                Destroy(suffix);

            suffix = Lettering.SpawnDigitOnTransform(transform, Suffix);
            if (suffix != null)
                suffix.transform.localPosition = new Vector3(0, 0, dist - 22f);
        }

        private void Update()
        {
            if (!LiveUpdate)
                return;

            Clear();
            UpdateMarkings();
            Apply();
        }

        public void InitializeMarkings()
        {
            Clear();
            UpdateMarkings();
            Apply();
        }

        private void UpdateMarkings()
        {
            // Without a Lettering asset, the digits are skipped and only the mesh markings are
            // built.
            if (UseLettering && Lettering != null)
                SpawnLettering();

            if (UseWidthMarkers)
                AddWidthMarkers();

            if (UseThresholdMarkers)
                AddTouchdownZoneMarkers();

            if (UseCenterlines)
                AddCenterline();
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// X is the centre across the runway and Z is the start along it. Width spreads evenly on
        /// both sides of X, and Length extends toward +Z.
        /// </summary>
        private struct MarkingQuad
        {
            public float Width;
            public float Length;
            public float X;
            public float Z;

            /// <summary>
            /// The corners are, in order: low-Z left, high-Z left, high-Z right, low-Z right. This
            /// is the order passed to AddQuad.
            /// </summary>
            public Vector3 V1 => new Vector3(X - Width / 2, 0, Z);
            public Vector3 V2 => new Vector3(X - Width / 2, 0, Z + Length);
            public Vector3 V3 => new Vector3(X + Width / 2, 0, Z + Length);
            public Vector3 V4 => new Vector3(X + Width / 2, 0, Z);
        }

        /// <summary>
        /// Lays out Count quads of equal width in a row across X, with Spacing between neighbours.
        /// </summary>
        private struct MarkingQuadSet
        {
            public float Count;
            public float Spacing;

            public MarkingQuad GetQuad(MarkingQuad quad, int index)
            {
                // r is half the total row width: Count widths plus Count − 1 gaps. Each index then
                // sits at −r + index × (Width + Spacing). For Count 4, Width 1.5 and Spacing 1, r
                // = 4.5 and X = −4.5, −2, 0.5, 3. Z is always 0, so callers set it themselves.
                var r = (Count * quad.Width + Spacing * (Count - 1)) / 2;
                return new MarkingQuad
                       {
                       Length = quad.Length,
                       Width = quad.Width,
                       X = -1 * r + quad.Width * index + Spacing * index,
                       Z = 0
                       };
            }
        }

        private void AddQuad(MarkingQuad quad)
        {
            AddQuad(quad.V1, quad.V2, quad.V3, quad.V4);
            // Every marking quad is coloured white.
            AddQuadColor(Color.white, Color.white);
        }

        private void AddCenterline()
        {
            // With length 1200, dash 35 and gap 25: floor(1200 / 60) − 1 = 19 dashes at Z = 80 +
            // 60i. The last one spans Z 1160 to 1195. With StopHalfway set, 19 / 2 = 9 dashes.
            var count = Mathf.FloorToInt(RunwayLength / (CenterlineLength + CenterlineGap)) - 1;
            if (StopHalfway)
                count /= 2;

            for (var i = 0; i < count; i++)
            {
                var cline = new MarkingQuad
                            {
                            Width = CenterlineWidth,
                            Length = CenterlineLength,
                            X = 0,
                            Z = (CenterlineGap + CenterlineLength) * i + CenterlineStartOffset
                            };
                AddQuad(cline);
            }
        }

        private void AddTouchdownZoneMarkers()
        {
            int groupCount;
            // Picks the number of marking groups from the runway length; 1200 is not below 1200,
            // so it gives 3 groups.
            if (RunwayLength < 900)
                groupCount = 1;
            else if (RunwayLength < 1_200)
                groupCount = 2;
            else if (RunwayLength < 1_500)
                groupCount = 3;
            else if (RunwayLength < 2_400)
                groupCount = 4;
            else
                groupCount = 6;

            // middleObjGroup picks which group gets the wider pair: lengths giving 1, 2, 3, 4 or 6
            // groups choose index 0, 0, 1, 1 or 2. middleQuad gives 1, 1, 2, 2 or 3.
            var middleObjGroup = groupCount / 3;
            var middleQuad = 1 + (groupCount - 1) / 2;

            for (var i = 0; i < groupCount; i++)
            {
                // special case
                if (i == middleObjGroup)
                {
                    // Width 30 gives a 5 m wide bar, within the 4–10 clamp. The pair sits at X
                    // ±7.5 and Z = 150 × (i + 1).
                    var width = Mathf.Clamp(RunwayWidth / 6, 4, 10);
                    var length = 30;
                    var spacing = 150;

                    var middleQuadObj = new MarkingQuad
                                        {
                                        Width = width,
                                        Length = length,
                                        X = -1 * RunwayWidth / 4,
                                        Z = spacing * (i + 1)
                                        };
                    AddQuad(middleQuadObj);
                    middleQuadObj.X = RunwayWidth / 4;
                    AddQuad(middleQuadObj);
                }
                else
                {
                    var length = 22.5f;
                    var spacing = 150;
                    var quad = new MarkingQuad
                               {
                               Width = ThresholdSize,
                               Length = length,
                               X = 0,
                               Z = spacing * (i + 1)
                               };
                    // Only a 2-group layout reaches this branch, because a single group is always
                    // the middle one. There, group 1 is one thin pair at X ±RunwayWidth/4 and Z
                    // 300.
                    if (middleQuad == 1)
                    {
                        quad.X = -1 * RunwayWidth / 4;
                        AddQuad(quad);
                        quad.X *= -1;
                        AddQuad(quad);
                    }
                    else
                    {
                        // The number of bars per side shrinks with distance. For 6 groups, indices
                        // 0, 1, 3, 4 and 5 get 3, 3, 2, 1 and 1 bars. For 3 groups, index 0 gets 2
                        // and index 2 gets 1.
                        var count = 1 + (groupCount - i - 1) / 2;
                        var qs = new MarkingQuadSet
                                 {
                                 Count = count,
                                 Spacing = ThresholdGap
                                 };

                        for (var j = 0; j < qs.Count; j++)
                        {
                            var quad2 = qs.GetQuad(quad, j);
                            // The row is shifted to the left quarter of the width, and Z is reset
                            // because GetQuad returns Z = 0. Negating X then mirrors each bar onto
                            // the right side.
                            quad2.X -= RunwayWidth / 4;
                            quad2.Z = spacing * (i + 1);
                            AddQuad(quad2);
                            quad2.X *= -1;
                            AddQuad(quad2);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Width 30 gives 4 bars per side. With WidthSize 1.5 and WidthGap 1, the left bar centres
        /// are X −12, −9.5, −7 and −4.5, mirrored to the right. Each bar runs 30 m from Z = 0.
        /// </summary>
        private void AddWidthMarkers()
        {
            int count;
            if (RunwayWidth < 23)
                count = 2;
            else if (RunwayWidth < 30)
                count = 3;
            else if (RunwayWidth < 45)
                count = 4;
            else if (RunwayWidth < 60)
                count = 6;
            else
                count = 8;

            var length = 30f;

            var qSet = new MarkingQuadSet
                       {
                       Count = count,
                       Spacing = WidthGap
                       };

            var quad = new MarkingQuad
                       {
                       Length = length,
                       Width = WidthSize,
                       X = 0,
                       Z = 0
                       };
            for (var i = 0; i < count; i++)
            {
                var quad2 = qSet.GetQuad(quad, i);
                quad2.X -= RunwayWidth / 4;
                AddQuad(quad2);
                quad2.X *= -1;
                AddQuad(quad2);
            }
        }
        #endregion
    }
}
