/*
 * Turns a set of buttons into one filter choice: each FilterButton relays its Unity click as an
 * event, and DatabaseFilterBar stores that button's Filter string as SelectedFilter and raises
 * OnFilterUpdated, which DatabaseMode handles by rebuilding its list.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Falcon.Database.UI
{
    /// <summary>
    /// Serializable so Unity can store the button and its filter string in the bar's inspector
    /// list; OnClicked fires only after InitializeEvents has hooked the Button.
    /// </summary>
    [Serializable]
    public class FilterButton
    {
        public Button Button;
        public string Filter = "All";
        public event Action OnClicked;

        public FilterButton(Button button, string filter)
        {
            Button = button;
            Filter = filter;
        }

        public void InitializeEvents()
        {
            Button.onClick.AddListener(() => OnClicked?.Invoke());
        }
    }

    public class DatabaseFilterBar : MonoBehaviour
    {
        public List<FilterButton> FilterButtons = new();
        public string SelectedFilter { get; private set; } = "All";
        public event Action OnFilterUpdated;

        private void Awake()
        {
            foreach (FilterButton button in FilterButtons)
            {
                button.InitializeEvents();
                // button is the loop variable, so each handler records its own button's Filter;
                // SelectedFilter changes before the event fires, so listeners read the new value.
                button.OnClicked += () =>
                {
                    SelectedFilter = button.Filter;
                    OnFilterUpdated?.Invoke();
                };
            }
        }

        /// <summary>
        /// Builds entries from child Buttons, using each button's label text as its filter string
        /// and skipping buttons without a text component; it adds to the list without clearing it
        /// first.
        /// </summary>
        void AutoPopulateList()
        {
            Button[] foundButtons = GetComponentsInChildren<Button>();

            foreach (Button button in foundButtons)
            {
                TextMeshProUGUI foundText = button.GetComponentInChildren<TextMeshProUGUI>();
                if (foundText != null)
                {
                    FilterButtons.Add(new FilterButton(button, foundText.text));
                }
            }
        }
    }
}
