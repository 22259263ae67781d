/*
 * Base class for widgets that keyboard and gamepad input can navigate. Move events pick the next
 * object from four explicitly assigned neighbours. A static field remembers the last selected
 * object, so a move that arrives after selection was cleared reselects it instead of jumping.
 * Subclasses override OnSelect and OnDeselect and call the base so that record stays current.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Falcon.ShapesUI
{
    public class ShapesUISelectable : MonoBehaviour, ISelectHandler, IDeselectHandler, IMoveHandler
    {
        [Header("Navigation")]
        public ShapesUISelectable NavigateUp;
        public ShapesUISelectable NavigateDown;
        public ShapesUISelectable NavigateRight;
        public ShapesUISelectable NavigateLeft;

        /// <summary>
        /// Shared by all selectables and written only in OnSelect.
        /// </summary>
        static GameObject LastSelectedGameObject;

        /// <summary>
        /// Each instance has its own list; the component adds itself on enable and removes itself
        /// on disable.
        /// </summary>
        public List<ShapesUISelectable> AllSelectables { get; private set; } = new List<ShapesUISelectable>();

        public virtual void OnDeselect(BaseEventData eventData) { }

        public virtual void OnSelect(BaseEventData eventData)
        {
            LastSelectedGameObject = gameObject;
        }

        protected virtual void OnEnable()
        {
            AllSelectables.Add(this);
        }

        protected virtual void OnDisable()
        {
            AllSelectables.Remove(this);
        }

        public virtual void OnMove(AxisEventData eventData)
        {
            // For example, if selection was cleared while this widget was the last one selected,
            // the first move reselects it and ignores the direction.
            if(EventSystem.current.currentSelectedGameObject == null && LastSelectedGameObject == gameObject)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
                return;
            }

            // A direction with no assigned neighbour, or MoveDirection.None, leaves the selection
            // where it is.
            switch (eventData.moveDir)
            {
                case MoveDirection.Up:
                    if (NavigateUp != null)
                        EventSystem.current.SetSelectedGameObject(NavigateUp.gameObject);
                    break;
                case MoveDirection.Down:
                    if (NavigateDown != null)
                        EventSystem.current.SetSelectedGameObject(NavigateDown.gameObject);
                    break;
                case MoveDirection.Left:
                    if (NavigateLeft != null)
                        EventSystem.current.SetSelectedGameObject(NavigateLeft.gameObject);
                    break;
                case MoveDirection.Right:
                    if (NavigateRight != null)
                        EventSystem.current.SetSelectedGameObject(NavigateRight.gameObject);
                    break;
            }
        }
    }

}
