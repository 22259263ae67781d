/*
 * Sizes a Shapes quad to cover this RectTransform plus Padding on every side, setting its four
 * vertices in Awake and again every frame.
 */
using UnityEngine;
using Shapes;

namespace Falcon.UI
{
    public class ShapesUIQuad : MonoBehaviour
    {
        [SerializeField]
        private Quad quad;

        public float Padding = 50;

        private RectTransform rectTransform;

        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            // Called once here so the quad has its shape before the first Update.
            UpdatePointPositions();
        }

        private void Update()
        {
            UpdatePointPositions();
        }

        private void UpdatePointPositions()
        {
            Vector3 pointPosition = new Vector3();
            // Vertices go clockwise from the top-left, 0 to 3, around the local origin; a 100x40
            // rect with Padding 10 gives x ±60 and y ±30.
            float halfWidth = rectTransform.rect.size.x * 0.5f;
            float halfHeight = rectTransform.rect.size.y * 0.5f;

            // Left, up
            pointPosition.x = -halfWidth - Padding;
            pointPosition.y = halfHeight + Padding;
            quad.SetQuadVertex(0, pointPosition);

            // Right, up
            pointPosition.x = halfWidth + Padding;
            pointPosition.y = halfHeight + Padding;
            quad.SetQuadVertex(1, pointPosition);

            // Right, down
            pointPosition.x = halfWidth + Padding;
            pointPosition.y = -halfHeight - Padding;
            quad.SetQuadVertex(2, pointPosition);

            // Left, down
            pointPosition.x = -halfWidth - Padding;
            pointPosition.y = -halfHeight - Padding;
            quad.SetQuadVertex(3, pointPosition);
        }
    }
}
