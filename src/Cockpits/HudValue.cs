/*
 * Shows a number through a configurable format string.
 */
using TMPro;
using UnityEngine;

namespace Falcon.Cockpits
{
    /// <summary>
    /// A simple formatted numeric value.
    /// </summary>
    public class HudValue : HudElement
    {
        [SerializeField]
        private TextMeshProUGUI text = null;

        [Tooltip("Simple Value")]
        [Space]
        public float value = 0f;

        public string format = "{0:0.}";
        public bool roundValue = true;

        protected override void UpdateDisplay()
        {
            // With roundValue set, Mathf.Round rounds halves to even, so 2.5 shows as 2.
            text.text = FastFormattedString.Build(format, roundValue ? Mathf.Round(value) : value);
        }
    }
}
