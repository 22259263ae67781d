/*
 * A toggle box drawn with Shapes lines. Clicks and submit events flip IsChecked, which shows or
 * hides the two cross lines and raises OnChecked. Pointer enter/exit and select/deselect set
 * IsHovered. UpdateColors paints from three states, checked in order: disabled, then hovered, then
 * normal. A disabled box ignores every input handler, so hover state is neither set nor cleared
 * while disabled.
 */
using System;
using Shapes;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Falcon.ShapesUI
{
    public class ShapesUICheckbox : ShapesUISelectable, IPointerClickHandler, ISubmitHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        [Space]
        public Color HoverColor = Color.white;

        public Color OutlineColor = Color.white;
        public Color CheckColor = Color.white;
        public Color DisabledColor = new Color(1, 1, 1, 0.25f);

        [Header("References")]
        [SerializeField] Polyline Outline;
        [SerializeField] Line CrossA, CrossB;

        public bool IsCheckedOnStart;
        public bool IsChecked { get; private set; }

        public bool IsDisabledOnStart;
        public bool IsDisabled { get; private set; }

        public bool IsHovered { get; private set; }

        public event Action OnChecked;

        void OnValidate()
        {
            UpdateColors();
        }

        void Awake()
        {
            // This runs before IsDisabled is copied from IsDisabledOnStart, so colours are first
            // painted as enabled and then repainted by SetDisabled below.
            UpdateColors();

            IsChecked = IsCheckedOnStart;
            ShowCheck(IsChecked);

            IsDisabled = IsDisabledOnStart;
            SetDisabled(IsDisabled);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (IsDisabled) return;
            SetCheck(!IsChecked);
        }

        public void OnSubmit(BaseEventData eventData)
        {
            if (IsDisabled) return;
            SetCheck(!IsChecked);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);

            if (IsDisabled) return;
            IsHovered = true;
            UpdateColors();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            base.OnDeselect(eventData);

            if (IsDisabled) return;
            IsHovered = false;
            UpdateColors();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (IsDisabled) return;
            IsHovered = true;
            UpdateColors();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (IsDisabled) return;
            IsHovered = false;
            UpdateColors();
        }

        public void SetCheck(bool isChecked)
        {
            IsChecked = isChecked;
            ShowCheck(isChecked);
            // Fires on every call, whether checking or unchecking and even when the value did not
            // change, so listeners must read IsChecked.
            OnChecked?.Invoke();
        }

        /// <summary>
        /// IsHovered is left unchanged, so a box disabled while hovered shows HoverColor again once
        /// re-enabled, until the pointer leaves.
        /// </summary>
        public void SetDisabled(bool isDisabled)
        {
            IsDisabled = isDisabled;
            UpdateColors();
        }

        void UpdateColors()
        {
            if (IsDisabled)
            {
                Outline.Color = DisabledColor;
                CrossA.Color = DisabledColor;
                CrossB.Color = DisabledColor;
                return;
            }

            // Hover overrides both the outline and the check colour, so a hovered box is drawn
            // entirely in HoverColor.
            Outline.Color = IsHovered ? HoverColor : OutlineColor;
            CrossA.Color = IsHovered ? HoverColor : CheckColor;
            CrossB.Color = IsHovered ? HoverColor : CheckColor;
        }

        /// <summary>
        /// Checked state is shown by activating the cross GameObjects rather than by colour, and
        /// hidden crosses are still recoloured by UpdateColors.
        /// </summary>
        void ShowCheck(bool show)
        {
            CrossA.gameObject.SetActive(show);
            CrossB.gameObject.SetActive(show);
        }
    }
}
