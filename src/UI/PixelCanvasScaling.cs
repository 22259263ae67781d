/*
 * Sets a CanvasScaler's scale factor to whole steps of 768 screen pixels of height, recomputing
 * only when the height changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Falcon.UI {
    public class PixelCanvasScaling : MonoBehaviour
    {
        [SerializeField] private CanvasScaler scaler = null;

        private int screenHeight = 0;

        private void Awake()
        {
            UpdateScaling();
        }
        private void Update()
        {
            UpdateScaling();
        }

        private void UpdateScaling()
        {
            if (screenHeight == Screen.height)
            {
                return;
            }
                

            screenHeight = Screen.height;

            // The integer division runs before Floor: 1440/768 gives 1 and 1536/768 gives 2.
            // Heights below 768 give 0, which is replaced by 0.5.
            float calculatedScaleFactor = Mathf.Floor(screenHeight / 768);

            if (calculatedScaleFactor <= Mathf.Epsilon)
            {
                calculatedScaleFactor = 0.5f;
            }

            scaler.scaleFactor = calculatedScaleFactor;
        }
    }
}
