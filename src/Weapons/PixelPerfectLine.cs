using UnityEngine;
using UnityEngine.Rendering;

namespace Falcon.Weapons
{
    /// <summary>
    /// Adjusts the width of the line renderer when far away in size of pixels.
    /// </summary>
    public class PixelPerfectLine : MonoBehaviour
    {
        /// <summary>
        /// The line renderer we are being adjusted.
        /// </summary>
        [SerializeField] private LineRenderer line;
        /// <summary>
        /// How small the trail width is allowed to get in pixels.
        /// </summary>
        [Tooltip("How small the trail width is allowed to get in pixels.")]
        public float MinimumPixelSize = 1.5f;
        /// <summary>
        /// Use a more accurate measure of distance averaged along the length of the line.
        /// </summary>
        [Tooltip("Use a more accurate measure of distance averaged along the length of the line.")]
        [SerializeField] private bool isLongLine;
        /// <summary>
        /// Stays at 1 until Awake reads the renderer's own width multiplier; every later width is
        /// derived from this cached value.
        /// </summary>
        private float startSize = 1f;

        /// <summary>
        /// Cache the width multiplier so it can be changed back when close.
        /// </summary>
        private void Awake() => startSize = line.widthMultiplier;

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
            // The event fires for every camera before it renders, so each camera gets a width
            // fitted to its own distance.
            float distance = GetDistance(cam.transform.position);
            // Pixel width = diameter × Rad2Deg × screen height / (distance × fov). E.g. width 0.1
            // at 100 units, fov 60, 1080 px high: 0.1 × 57.3 × 1080 / 6000 ≈ 1.03 px, below the
            // 1.5 px minimum.
            if (DistanceAndDiameterToPixelSize(distance, startSize, cam) < MinimumPixelSize)
            {
                // The inverse of the check above: 1.5 × 100 × 60 / (57.3 × 1080) ≈ 0.145 units
                // wide. The result grows linearly with distance.
                float diameter = PixelSizeAndDistanceToDiameter(MinimumPixelSize, distance, cam);
                // Only the multiplier changes, so any width curve on the line keeps its shape.
                line.widthMultiplier = diameter;
            }
            else
                line.widthMultiplier = startSize;
        }

        /// <summary>
        /// Gets the distance between the line renderer and the camera.
        /// </summary>
        /// <param name="cameraPosition">The position of the camera we are rendering.</param>
        /// <returns>A distance in units.</returns>
        private float GetDistance(Vector3 cameraPosition)
        {
            // With no points, or when not a long line, the component's own position stands in for
            // the whole line.
            float distance;
            //if not a long line then take from the middle quick.
            if (!isLongLine || line.positionCount == 0)
                    distance = Vector3.Distance(transform.position, cameraPosition);
            else if (line.positionCount > 2)
            {
                float distanceToStart = Vector3.Distance(cameraPosition, line.GetPosition(0));
                // Integer division picks the middle point: 5 points gives index 2, and 4 points
                // gives index 2, the later of the two middles.
                float distanceToMiddle = Vector3.Distance(cameraPosition, line.GetPosition((line.positionCount / 2)));
                float distanceToEnd = Vector3.Distance(cameraPosition, line.GetPosition((line.positionCount - 1)));
                // This is a three-sample average, not a true average over every point, so a
                // strongly curved line can still be misjudged.
                distance = (distanceToStart + distanceToMiddle + distanceToEnd) / 3f;
            }
            //single segment line
            else if(line.positionCount == 2)
            {
                float distanceToStart = Vector3.Distance(cameraPosition, line.GetPosition(0));
                float distanceToEnd = Vector3.Distance(cameraPosition, line.GetPosition(1));
                // With two points this is the distance to the segment's two ends averaged, not to
                // its midpoint.
                distance = (distanceToStart + distanceToEnd) / 2f;
            }
            else
                distance = Vector3.Distance(cameraPosition, line.GetPosition(0));
            return distance;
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
