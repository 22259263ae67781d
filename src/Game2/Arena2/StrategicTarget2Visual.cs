/*
 * Draws a strategic target on the map with the Shapes library: three discs sized to the target's
 * Radius, a text label, and lines toward linked targets. Update hides everything while the target
 * is not arena-active. Otherwise it tints the discs in the faction colour faded by camera height,
 * sets the arc from strength, and rebuilds the label only when the name, strength or destroyed
 * state changes. DrawShapes runs for each rendering camera, turning and scaling the label for that
 * camera and drawing link lines. Toward same-coalition targets it draws a line to the midpoint;
 * toward others, a line ending in an arrowhead.
 */
using Falcon.Buildings;
using Falcon.Targeting;
using Shapes;
using System.Text;
using TMPro;
using UnityEngine;

namespace Falcon.Game2.Arena2
{
    public class StrategicTarget2Visual : ImmediateModeShapeDrawer
    {
        [Header("References")]
        [SerializeField]
        private StrategicTarget2 Target;

        [Header("Visuals")]
        [SerializeField]
        private Disc CaptureArc;
        [SerializeField]
        private Disc CaptureFill;
        [SerializeField]
        private Disc OutlineDisc;
        [SerializeField]
        private TextMeshPro NameText;

        [Space]
        public float TextSize = 1f;
        /// <summary>
        /// Cached in Update and reused by DrawShapes and the label colour.
        /// </summary>
        Color factionColor = Color.white;
        StringBuilder builder = new StringBuilder();

        /// <summary>
        /// Binds a target assigned in the inspector; targets created at runtime bind through
        /// SetNewTarget instead.
        /// </summary>
        void Start()
        {
            if (Target != null)
            {
                SetNewTarget(Target);
            }
        }

        /// <summary>
        /// The last strength and destroyed state the label was built from, used to detect changes.
        /// </summary>
        private float capturePercent;
        private bool isDisabled;
        private void Update()
        {
            if (Target == null)
                return;

            ShowVisuals(Target.IsTargetArenaActive);
            if (!Target.IsTargetArenaActive)
            {
                return;
            }
            factionColor = Target.Faction != null ? Target.Faction.Color : Color.white;
            float cameraFade = Camera.main != null ? GetTransparencyFromCameraHeight(Camera.main.transform.position.y) : 1;
            // Fill, arc and outline use 10%, 30% and 100% of the faction colour, blended from
            // black.
            CaptureFill.Color = GetCameraFadedColor(cameraFade, Color.Lerp(Color.black, factionColor, .1f));
            CaptureArc.Color = GetCameraFadedColor(cameraFade, Color.Lerp(Color.black, factionColor, .3f));
            OutlineDisc.Color = GetCameraFadedColor(cameraFade, factionColor);
            // Strength 0.5 gives an arc end of π, a half circle.
            CaptureArc.AngRadiansEnd = Mathf.Lerp(0, 2 * Mathf.PI, Target.StrengthNormalized);
            if (NameText.text != Target.DisplayName
                || capturePercent != Target.StrengthNormalized
                || isDisabled != Target.IsTargetDestroyed)
            {
                var criticalHP = Target.GetCriticalTargetHPNormalized();
                var isBeingCaptured = Target.IsBeingCaptured;
                // Shown as the captured share, so strength 0.25 reads as 75%.
                var capturePercent = (1 - Target.StrengthNormalized) * 100;
                UpdateName(
                    displayName: Target.DisplayName,
                    isDisabled: Target.IsTargetDestroyed,
                    hpNormalized: criticalHP,
                    isBeingCaptured: isBeingCaptured,
                    capturePercent: capturePercent,
                    isOwnSide: IsTargetFriendlyToPlayerInArena()
                    );
            }

            capturePercent = Target.StrengthNormalized;
            isDisabled = Target.IsTargetDestroyed;
        }


        /// <summary>
        /// Must be called before anything is drawn, since Update and DrawShapes do nothing without
        /// a target.
        /// </summary>
        public void SetNewTarget(StrategicTarget2 Target)
        {
            this.Target = Target;
            CaptureArc.Radius = Target.Radius;
            CaptureFill.Radius = Target.Radius;
            OutlineDisc.Radius = Target.Radius;
        }

        public void ShowVisuals(bool show)
        {
            CaptureArc.enabled = show;
            CaptureFill.enabled = show;
            OutlineDisc.enabled = show;
            NameText.enabled = show;
        }

        public void UpdateName(string displayName, bool isDisabled, float hpNormalized, bool isBeingCaptured, float capturePercent, bool isOwnSide)
        {
            builder.Clear();
            builder.AppendLine(displayName);
            if(isBeingCaptured)
            {
                // On the player's side the line warns of an enemy capture; otherwise it reads
                // plain Capturing.
                if (isOwnSide)
                {
                    // The {0:00.} format rounds to a whole number with at least two digits, so 5.4
                    // shows as 05 and 100 as 100.
                    builder.AppendFormat("Enemy Capturing {0:00.}%\n", capturePercent);
                }
                else
                {
                    builder.AppendFormat("Capturing {0:00.}%\n", capturePercent);
                }
            }
            if(isDisabled)
            {
                builder.AppendLine("<color=grey>Disabled</color>");
            }
            else if (hpNormalized < 1)
            {
                // Damage is the floored missing share clamped to 0–100, so hp 0.734 shows as 26%
                // Damaged.
                builder.AppendFormat("<color=grey>{0:00.}% Damaged</color>", Mathf.Clamp(Mathf.FloorToInt((1 - hpNormalized)*100), 0, 100));
            }
            NameText.text = builder.ToString();
        }

        public override void DrawShapes(Camera cam)
        {
            base.DrawShapes(cam);
            if (Target == null)
                return;

            if (!Target.IsTargetArenaActive)
            {
                return;
            }
            TransformTextForCamera(cam);
            using (Draw.Command(cam))
            {
                float cameraFade = GetTransparencyFromCameraHeight(cam.transform.position.y);
                var lineColor = GetCameraFadedColor(cameraFade, factionColor);
                Draw.ResetAllDrawStates();
                // With additive blending, colours faded toward black add less light, so the lines
                // vanish as the fade reaches 0.
                Draw.BlendMode = ShapesBlendMode.Additive;
                Draw.LineGeometry = LineGeometry.Billboard;
                Draw.Thickness = 2;
                Draw.ThicknessSpace = ThicknessSpace.Pixels;
                Draw.Color = lineColor;
                Draw.ZOffsetFactor = -1;
                foreach (var otherTarget in Target.Links)
                {
                    if(otherTarget.IsTargetArenaActive)
                    {
                        // Each target draws only its own half of a link, from its rim toward the
                        // midpoint; when both targets list each other, the halves meet.
                        Vector3 direction = (otherTarget.transform.position - transform.position).normalized;
                        float distance = Vector3.Distance(otherTarget.transform.position, transform.position);
                        Vector3 targetRimPosition = transform.position + (direction * Target.Radius);
                        if (otherTarget.Faction != null && Target.Faction != null
                            && otherTarget.Faction.Coalition == Target.Faction.Coalition)
                        {
                            Vector3 halfPoint = transform.position + (direction * (distance / 2));
                            Draw.Line(targetRimPosition, halfPoint);
                            Debug.DrawLine(targetRimPosition, targetRimPosition + Vector3.up * 1000);
                            Debug.DrawLine(halfPoint, halfPoint + Vector3.up * 1000);
                        }
                        else
                        {
                            // Toward an enemy or ownerless target the line stops 500 units short
                            // of the midpoint, where the arrowhead's base begins.
                            Vector3 halfPoint = transform.position + (direction * ((distance / 2) - 500));
                            Draw.Line(targetRimPosition, halfPoint);
                            Vector3 halfPoint2 = transform.position + (direction * (distance / 2));
                            Draw.PushMatrix();
                            // The matrix points local +Z toward the linked target, so the
                            // triangle's apex sits at the midpoint and its 300-wide base lies 500
                            // units back toward this target.
                            Draw.Matrix = Matrix4x4.TRS(halfPoint2, Quaternion.LookRotation(direction, Vector3.up), Vector3.one);
                            Draw.Line(new Vector3(0, 0, 0), new Vector3(150, 0, -500)); 
                            Draw.Line(new Vector3(150, 0, -500), new Vector3(-150, 0, -500)); 
                            Draw.Line(new Vector3(-150, 0, -500), new Vector3(0, 0, 0)); 
                            Draw.PopMatrix();
                            
                            Debug.DrawLine(targetRimPosition, targetRimPosition + Vector3.up * 1000);
                            Debug.DrawLine(halfPoint, halfPoint + Vector3.up * 1000);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses only the vertical gap between camera and target, not the full distance.
        /// </summary>
        float GetTransparencyFromCameraHeight(float cameraHeight)
        {
            var absY = Mathf.Abs(transform.position.y - cameraHeight);
            return Falcon.Utilities.Maths.Remap(150, 300, 0, 1, absY);
        }

        Color GetCameraFadedColor(float cameraFade, Color color)
        {
            // A fade of 0 gives black and a fade of 1 gives the full colour.
            return Color.Lerp(Color.black, color, cameraFade);
        }

        bool IsTargetFriendlyToPlayerInArena()
        {
            // With no arena, or an arena that is not running, every target counts as friendly.
            if (ArenaGame.Instance == null)
                return true;

            if (!ArenaGame.Instance.IsArenaRunning)
                return true;

            return ArenaGame.Instance.PlayerCoalition == Target.Coalition;
        }

        void TransformTextForCamera(Camera cam)
        {
            var lookDir = NameText.transform.position - cam.transform.position;
            var distance = lookDir.magnitude;
            // Aligns the label's forward with the view ray from the camera.
            NameText.transform.rotation = Quaternion.LookRotation(lookDir, Vector3.up);

            // Size grows with distance, is clamped to 1–2, then scaled by field of view: at 9000
            // units with TextSize 1 it is 1.5, or 0.75 at a 30° field of view.
            var sizeFactor = distance / 6000f * TextSize;
            sizeFactor = Mathf.Clamp(sizeFactor, 1, 2);

            //field of view scale adjustment
            sizeFactor *= cam.fieldOfView / 60;

            NameText.transform.localScale = Vector3.one * sizeFactor;

            // Fully transparent within 1000 units, fully opaque beyond 3000, and half at 2000.
            float transparency = (Mathf.InverseLerp(1f, 3f, distance/1000));

            // Blends from the faction colour with zero alpha to the full faction colour.
            NameText.color = Color.Lerp(factionColor * new Vector4(1, 1, 1, 0), factionColor, transparency);
        }
    }
}
