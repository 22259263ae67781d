/*
 * Base for HUD readouts that limits UpdateDisplay to refreshRate. A countdown drops by the frame
 * time, and when it reaches zero the display refreshes and the countdown resets.
 */
using UnityEngine;

namespace Falcon.Cockpits
{
    /// <summary>
    /// A single HUD element, refreshed at a fixed rate.
    /// </summary>
    public abstract class HudElement : MonoBehaviour
    {
        [Range(0.5f, 60f)]
        [Tooltip("How quickly the display will update in hertz.")]
        public float refreshRate = 15f;

        private float refreshDelay = 0.1f;
        private float timeToNextRefresh = 0f;

        private void Awake()
        {
            // The delay is computed once, so changing refreshRate after Awake has no effect. At 15
            // Hz the delay is about 0.067 s.
            refreshDelay = 1.0f / refreshRate;
        }

        private void Update()
        {
            timeToNextRefresh -= Time.deltaTime;
            if (timeToNextRefresh <= 0)
            {
                UpdateDisplay();
                timeToNextRefresh = refreshDelay;
            }
        }

        protected abstract void UpdateDisplay();
    }
}
