using UnityEngine;
using UnityEngine.UI;

namespace Falcon.UI
{
    /// <summary>
    /// Simple script to move a RectTransform to where the cursor is.
    /// </summary>
    public class FollowCursor : MonoBehaviour
    {
        private RectTransform rect;
        private Image[] images;

        private void Awake()
        {
            rect = GetComponent<RectTransform>();
            images = GetComponentsInChildren<Image>();
        }

        private void Update()
        {
            // Check cursor mode, set position and enable.
            if (Camera.main != null)
            {
                Vector3 pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                pos.z = 0;
                // The anchored position is set straight from pixel coordinates, so it lines up
                // with the cursor only when anchors sit at the bottom-left and the canvas is not
                // scaled.
                rect.anchoredPosition = Input.mousePosition;

                foreach (Image image in images)
                {
                    image.enabled = true;
                } 
                
                return;
            }

            // Disable because not needed.
            foreach (Image image in images)
            {
                image.enabled = false;
            }
        }
    }
}
