/*
 * Restores keyboard and gamepad focus. While nothing is selected, a Horizontal or Vertical axis
 * beyond half its range, or a Submit or Cancel press, selects the EventSystem's first selected
 * object.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Falcon.ShapesUI
{
    public class ShapesUIStandaloneInputModule : MonoBehaviour
    {
        void Update()
        {
            if (EventSystem.current.currentSelectedGameObject != null) return;

            bool triggerSelect =
                Mathf.Abs(Input.GetAxis("Horizontal")) > 0.5f ||
                Mathf.Abs(Input.GetAxis("Vertical")) > 0.5f ||
                Input.GetButtonDown("Submit") ||
                Input.GetButtonDown("Cancel");

            if (triggerSelect)
            {
                EventSystem.current.SetSelectedGameObject(EventSystem.current.firstSelectedGameObject);
            }
        }
    }
}
