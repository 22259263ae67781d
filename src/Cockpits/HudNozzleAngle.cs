/*
 * Shows the nozzle angle in whole degrees. It is rounded with Mathf.Round before formatting, which
 * rounds halves to even, so 44.5 shows as 44.
 */
using TMPro;
using UnityEngine;

namespace Falcon.Cockpits
{
    /// <summary>
    /// The V/STOL nozzle angle.
    /// </summary>
    public class HudNozzleAngle : HudElement
    {
        [SerializeField]
        private TextMeshProUGUI nozzle = null;

        [Tooltip("Nozzle angle")]
        [Space]
        public float angle = 0f;

        protected override void UpdateDisplay()
        {
            nozzle.text = FastFormattedString.Build("{0:0.}", Mathf.Round(angle));
        }
    }
}
