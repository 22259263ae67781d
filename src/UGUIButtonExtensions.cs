/*
 * Gets or sets a button's label through the first TextMeshPro or legacy Text component found on
 * the button or its children.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public static class UGUIButtonExtensions
{
    public static void SetTextTMPro(this Button button, string text)
    {
        // If no such component is found, GetComponentInChildren returns null and the text access
        // throws.
        button.GetComponentInChildren<TextMeshProUGUI>().text = text;
    }

    public static void SetTextUGUI(this Button button, string text)
    {
        button.GetComponentInChildren<Text>().text = text;
    }

    public static string GetTextTMPro(this Button button)
    {
        return button.GetComponentInChildren<TextMeshProUGUI>().text;
    }

    public static string GetTextUGUI(this Button button)
    {
        return button.GetComponentInChildren<UnityEngine.UI.Text>().text;
    }

}
