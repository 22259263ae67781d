/*
 * Mirrors a slider's value into a TextMeshPro label and reformats the label only when the value
 * changes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class SyncTextToSlider : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI text;
    [SerializeField]
    private Slider slider;

    [FormerlySerializedAs("format")]
    public string Format = "0.0";
    public string Suffix = "";

    /// <summary>
    /// Starting at float.MinValue makes the first Update write the label.
    /// </summary>
    float lastValue = float.MinValue;

    private void Update()
    {
        if (slider.value != lastValue)
        {
            UpdateValue(slider.value);
            lastValue = slider.value;
        }
    }

    void UpdateValue(float value)
    {
        if (Suffix.Length == 0)
        {
            // Format is a numeric format string; with "0.0", a value of 3.14159 shows as 3.1.
            text.text = value.ToString(Format);
        }
        else
        {
            text.text = value.ToString(Format) + Suffix;
        }
    }
}
