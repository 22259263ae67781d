/*
 * Draws a camera-facing rectangle at this object's position before each camera renders. The size
 * of the rectangle grows with distance, so it keeps a roughly constant size on screen.
 */
using UnityEngine;
using Shapes;

namespace Falcon.Effects.Visibility
{
    public class ConstantSize : MonoBehaviour
    {
        public float Size = 1.0f;
        public Color Color = Color.white;

        private void OnEnable()
        {
            UnityEngine.Rendering.RenderPipelineManager.beginCameraRendering += OnBeginRendering;
        }

        private void OnDisable()
        {
            UnityEngine.Rendering.RenderPipelineManager.beginCameraRendering -= OnBeginRendering;

            // The scale is reset on disable.
            transform.localScale = Vector3.one;
        }

        private void OnBeginRendering(UnityEngine.Rendering.ScriptableRenderContext context, Camera camera)
        {
            // Assumes square rectangle.
            float scale = Vector3.Distance(camera.transform.position, transform.position) * (Size / Screen.width);

            // The rectangle takes the camera's rotation so it always faces the viewer.
            Draw.Rectangle(transform.position, camera.transform.rotation, scale, scale, Color);
        }
    }
}
