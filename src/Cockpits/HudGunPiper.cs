/*
 * Moves the gun piper to the screen position of ImpactPoint at the refresh rate, projecting
 * through Camera.main into the projection rect through the cockpit camera. The piper is hidden
 * when the point is behind the view. Nothing happens until CockpitCamera is set.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Falcon.Cockpits
{
    /// <summary>
    /// The HUD gun piper.
    /// </summary>
    public class HudGunPiper : HudElement
    {
        [Tooltip("Rect used for projecting a world position to the HUD. Typically the parent.")]
        [SerializeField]
        private RectTransform projectionRect = null;

        [SerializeField]
        private RectTransform self = null;
        [SerializeField]
        private Image piper = null;

        [Space]
        public Vector3 ImpactPoint = Vector3.zero;

        public Camera CockpitCamera;

        protected override void UpdateDisplay()
        {
            if (CockpitCamera == null)
            {
                return;
            }

            Vector3 screenPoint = Camera.main.WorldToScreenPoint(ImpactPoint);
            if (screenPoint.z > 0)
            {
                RectTransformUtility.ScreenPointToLocalPointInRectangle(projectionRect, screenPoint, CockpitCamera, out Vector2 hudPoint);
                self.localPosition = hudPoint;
            }

            // When the point is behind the view, the piper keeps its last position but is
            // disabled.
            piper.enabled = screenPoint.z > 0;
        }
    }
}
