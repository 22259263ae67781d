/*
 * Draws a world-space mouse cursor from a Shapes outline and fill. After the main camera renders,
 * the cursor is moved under the mouse and turned to match the camera. Each frame, the fill is
 * shown and tinted from UI hover and left-button state.
 */
using Shapes;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;

namespace Falcon.ShapesUI
{
    public class ShapesUICursor : MonoBehaviour
    {
        [Space]
        public bool showWindowsCursor = true;

        [Header("References")]
        [SerializeField] Polyline Outline;
        [SerializeField] Polygon Fill;

        void OnEnable()
        {
            RenderPipelineManager.endCameraRendering += UpdateCursor;
        }

        void OnDisable()
        {
            RenderPipelineManager.endCameraRendering -= UpdateCursor;
        }

        void UpdateCursor(ScriptableRenderContext context, Camera camera)
        {
            // Only orient towards the main camera.
            if (camera != Camera.main) return;

            Cursor.visible = showWindowsCursor;

            Vector3 mousePosition = Input.mousePosition;
            mousePosition.z = 25.0f; // For some reason this has to be non-zero.
            // The z value is the distance from the camera, so the cursor sits 25 units in front of
            // it.
            transform.position = camera.ScreenToWorldPoint(mousePosition);
            transform.rotation = camera.transform.rotation;
        }

        void Update()
        {
            bool isHovered = EventSystem.current.IsPointerOverGameObject();
            bool isClicked = Input.GetMouseButton(0);
            Fill.enabled = isHovered | isClicked;

            // A held button gives a solid fill in the outline colour, and hover alone gives that
            // colour at half alpha. With neither, the fill is disabled and keeps its last colour.
            if (isClicked)
            {
                Fill.Color = Outline.Color;
            }
            else if (isHovered)
            {
                Color colorA = Outline.Color;
                colorA.a = 0.5f;
                Fill.Color = colorA;
            }
        }
    }
}
