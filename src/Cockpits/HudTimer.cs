/*
 * Shows a whole number of seconds in TimeSpan's default form: 3725 gives 01:02:05, and a day or
 * more adds a day prefix, as in 1.00:00:05.
 */
using System;
using TMPro;
using UnityEngine;

namespace Falcon.Cockpits
{
    /// <summary>
    /// An hour:minutes:seconds timer.
    /// </summary>
    public class HudTimer : HudElement
    {
        [SerializeField]
        private TextMeshProUGUI timerText = null;

        [Tooltip("Time to display on this timer in seconds")]
        [Space]
        public int time = 0;

        protected override void UpdateDisplay()
        {
            TimeSpan span = TimeSpan.FromSeconds(time);
            timerText.text = span.ToString();
        }
    }
}
