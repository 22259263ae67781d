using UnityEngine;
using UnityEngine.Rendering;

namespace Falcon.Weapons
{
    /// <summary>
    /// Forces the trail to remain the same width as far away as reasonable.
    /// </summary>
    public class PixelPerfectTrail : MonoBehaviour
    {
        /// <summary>
        /// The trail we are being adjusted.
        /// </summary>
        [SerializeField] private TrailRenderer trail;
        /// <summary>
        /// How small the trail width is allowed to get in pixels.
        /// </summary>
        [Tooltip("How small the trail width is allowed to get in pixels.")]
        public float MinimumPixelSize = 1.5f;

        /// <summary>
        /// Stays at 1 until Awake reads the trail's width multiplier; the near-camera width always
        /// comes back to this value.
        /// </summary>
        private float startSize = 1f;

        /// <summary>
        /// Cache the width multiplier so it can be changed back when close.
        /// </summary>
        private void Awake() => startSize = trail.widthMultiplier;

        /// <summary>
        /// Register the function to be called every frame.
        /// </summary>
        private void OnEnable() => RenderPipelineManager.beginCameraRendering += ScaleWithDistance;

        /// <summary>
        /// Unregister the function to be called every frame.
        /// </summary>
        private void OnDisable() => RenderPipelineManager.beginCameraRendering -= ScaleWithDistance;

        /// <summary>
        /// Scales the trail based on the distance from the main camera.
        /// </summary>
        /// <param name="context">The rendering context.</param>
        /// <param name="cam">The camera to work from.</param>
        private void ScaleWithDistance(ScriptableRenderContext context, Camera cam)
        {
            // Uses only the emitter's position, so a long trail is judged by its newest end.
            float distance = Vector3.Distance(cam.transform.position, transform.position);
            // E.g. width 0.05 at 50 units, fov 60, 1080 px high: 0.05 × 57.3 × 1080 / 3000 ≈ 1.03
            // px. That is under the minimum, so the trail is widened.
            if(DistanceAndDiameterToPixelSize(distance, startSize, cam) < MinimumPixelSize)
            {
                // 1.5 × 50 × 60 / (57.3 × 1080) ≈ 0.073 units. This grows linearly with distance
                // until the trail is close enough to use its start size again.
                float diameter = PixelSizeAndDistanceToDiameter(MinimumPixelSize, distance, cam);
                trail.widthMultiplier = diameter;
            }
            else
                trail.widthMultiplier = startSize;
        }

        /// <summary>
        /// Computes diameter of an object to match a pixel width.
        /// </summary>
        /// <param name="pixelSize">The desired pixel size with.</param>
        /// <param name="distance">How far the object is from the camera.</param>
        /// <param name="cam">The camera.</param>
        /// <returns>The diameter in units.</returns>
        private float PixelSizeAndDistanceToDiameter(float pixelSize, float distance, Camera cam) =>
            (pixelSize * distance * cam.fieldOfView) / (Mathf.Rad2Deg * (float)Screen.height);

        /// <summary>
        /// Computes pixel width of an object based on its diameter.
        /// </summary>
        /// <param name="distance">The distance from the camera.</param>
        /// <param name="diameter">The diameter of the object.</param>
        /// <param name="cam">The camera.</param>
        /// <returns>The amount of pixels wide.</returns>
        private float DistanceAndDiameterToPixelSize(float distance, float diameter, Camera cam) =>
            (diameter * Mathf.Rad2Deg * (float)Screen.height) / (distance * cam.fieldOfView);
    }
}
