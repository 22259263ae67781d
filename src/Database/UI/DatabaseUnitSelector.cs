/*
 * Shows one page of unit buttons along with a page counter and a breadcrumb path. It reports what
 * the user does through events. The next and previous buttons only raise OnPageNext or
 * OnPagePrevious; the selector keeps no page state. Callers fill each page with ClearListing and
 * AddListing and set the counter. A listing click stores the unit's name in LastSelectedUnit
 * before raising OnUnitSelected, so listeners can read it.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Falcon.Database.UI
{
    public class DatabaseUnitSelector : MonoBehaviour
    {
        [Header("Prefabs")]
        [SerializeField] private Button ListingButtonPrefab;

        [Header("References")]
        [SerializeField] private Transform ContentContainer;

        [SerializeField] private TextMeshProUGUI Directory;
        [SerializeField] private List<TextMeshProUGUI> PageCounters = new List<TextMeshProUGUI>();
        [SerializeField] private List<Button> NextPageButtons = new List<Button>();
        [SerializeField] private List<Button> PreviousPageButtons = new List<Button>();

        [Header("Properties")]
        public int MaxItemsPerPage = 27;
        public string LastSelectedUnit { get; private set; } = "";

        private List<Button> unitButtons = new List<Button>();

        public event Action OnPageNext;
        public event Action OnPagePrevious;
        public event Action OnUnitSelected;

        private void Awake()
        {
            // Every listed button raises the same event, which allows several controls, such as
            // top and bottom ones, to share one handler.
            foreach (Button button in NextPageButtons)
            {
                button.onClick.AddListener(() => { 
                    OnPageNext?.Invoke();
                });
            }
            foreach (Button button in PreviousPageButtons)
            {
                button.onClick.AddListener(() => { 
                    OnPagePrevious?.Invoke();
                });
            }
        }

        public void SetPageNumbers(int current, int total)
        {
            foreach (TextMeshProUGUI pageCounter in PageCounters)
            {
                // 00 pads to two digits, so page 3 of 12 shows as "03/12".
                pageCounter.text = string.Format("{0:00}/{1:00}", current, total);
            }
        }

        public void SetUnitDirectory(DatabaseCategory category, string filter, string displayName)
        {
            // With an empty filter the path has two parts, "Category / Name"; otherwise it has
            // three.
            string text = filter.Length > 0 ? string.Format("{0} / {1} / {2}", category, filter, displayName) : string.Format("{0} / {1}", category, displayName);
            Directory.text = text;
        }

        public void AddListing(string unitName, string displayName)
        {
            Button newButton = Instantiate(ListingButtonPrefab, ContentContainer);
            newButton.GetComponentInChildren<TextMeshProUGUI>().text = displayName;
            // The lambda captures this button's unitName, so each button reports its own unit.
            newButton.onClick.AddListener(() => {
                LastSelectedUnit = unitName;
                OnUnitSelected?.Invoke();
            });

            unitButtons.Add(newButton);
        }

        public void ClearListing()
        {
            foreach (Button button in unitButtons)
            {
                // Unity removes destroyed objects at the end of the frame, but the list is cleared
                // right away so new listings start from empty.
                Destroy(button.gameObject);
            }
            unitButtons.Clear();

        }
    }
}
