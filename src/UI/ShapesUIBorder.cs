/*
 * Keeps a Shapes polyline outlining this RectTransform, enlarged by Padding on every side, and
 * recomputes its four corners every frame so it follows size changes.
 */
using System.Collections.Generic;
using UnityEngine;
using Shapes;

namespace Falcon.UI
{
	public class ShapesUIBorder : MonoBehaviour
	{
		[SerializeField]
		private Polyline polyline;

		public float Padding = 50;

		private RectTransform rectTransform;

		private List<Vector3> points;

		private void Awake()
		{
			// Four placeholder points give the polyline a list before the first Update fills in
			// the real corners.
			points = new List<Vector3>(4) { new Vector3(), new Vector3(), new Vector3(), new Vector3() };
			rectTransform = GetComponent<RectTransform>();
			polyline.SetPoints(points);
		}

		private void Update()
		{
			UpdatePointPositions();
			polyline.SetPoints(points);
		}

		private void UpdatePointPositions()
		{
			Vector3 pointPosition = new Vector3();
			// Corners are centred on the local origin, so they match the rect only when the pivot
			// is at its centre; a 200x100 rect with Padding 50 gives x ±150 and y ±100.
			float halfWidth = rectTransform.rect.size.x * 0.5f;
			float halfHeight = rectTransform.rect.size.y * 0.5f;

			// Left, up
            pointPosition.x = -halfWidth - Padding;
            pointPosition.y = halfHeight + Padding;
            points[0] = pointPosition;

            // Right, up
            pointPosition.x = halfWidth + Padding;
            pointPosition.y = halfHeight + Padding;
            points[1] = pointPosition;

            // Right, down
            pointPosition.x = halfWidth + Padding;
            pointPosition.y = -halfHeight - Padding;
            points[2] = pointPosition;

            // Left, down
            pointPosition.x = -halfWidth - Padding;
            pointPosition.y = -halfHeight - Padding;
            points[3] = pointPosition;
		}
	}
}
