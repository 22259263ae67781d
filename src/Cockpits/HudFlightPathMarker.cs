/*
 * Places the flight path marker on the HUD at the refresh rate. It projects a point 100 units
 * along the velocity from the ownship into screen space through Camera.main, then into the
 * projection rect's local space through the cockpit camera, and moves itself there. Caging pins
 * the marker to X = 0 and keeps positioning it even when the point is behind the view.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Falcon.Cockpits
{
    /// <summary>
    /// The HUD FPM.
    /// </summary>
    public class HudFlightPathMarker : HudElement
    {
        [Tooltip("Rect used for projecting a world position to the HUD. Typically the parent.")]
        [SerializeField]
        private RectTransform projectionRect = null;

        [SerializeField]
        private RectTransform self = null;
        [SerializeField]
        private Image fpm = null;

        [Tooltip("When true, the flight path marker stays centered on X = 0")]
        public bool isCaged = false;

        [Tooltip("When the FPM is less than this distance from the vertical center, it will hide.")]
        public float hideDistance = 0;

        public Vector3 ownShipPosition = Vector3.zero, velocity = Vector3.zero;

        public Camera CockpitCamera;

        protected override void UpdateDisplay()
        {
            if (CockpitCamera == null)
            {
                return;
            }

            // A zero velocity normalizes to zero, so the ownship position itself is projected.
            Vector3 velocityVector = velocity.normalized * 100;
            Vector3 screenPoint = Camera.main.WorldToScreenPoint(ownShipPosition + velocityVector);

            bool showText = true;

            if (screenPoint.z > 0 || isCaged)
            {
                RectTransformUtility.ScreenPointToLocalPointInRectangle(projectionRect, screenPoint, CockpitCamera, out Vector2 hudPoint);

                if (isCaged)
                {
                    hudPoint.x = 0;
                }

                // hideDistance applies only above 1. The marker then shows only while its
                // horizontal offset exceeds that distance, so a caged marker at x = 0 is hidden.
                if (hideDistance > 1)
                {
                    showText &= Mathf.Abs(hudPoint.x) > hideDistance;
                }

                // Reached with a point behind the camera only when the marker is caged. In that
                // case the projected y is negated.
                if (screenPoint.z < 0)
                {
                    hudPoint.y *= -1;
                }
                self.localPosition = hudPoint;
            }

            if (!isCaged)
            {
                showText &= screenPoint.z > 0;
            }
            fpm.enabled = showText;
        }
    }
}
