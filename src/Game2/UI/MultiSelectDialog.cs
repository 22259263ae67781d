/*
 * Presents a list of strings as paged buttons and resolves with the clicked entry, or with the
 * given default when Cancel is pressed. The string overload does the work: it loads
 * selectableOptions, renders page 0 through ShowPageOfEntries, wires the page and cancel buttons,
 * and waits on IsFinished, which the list buttons and Cancel set. The enum and dictionary
 * overloads turn their values into strings, call it, and map the returned string back.
 */
using Cysharp.Threading.Tasks;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Falcon.Game2.UI
{
    public class MultiSelectDialog : MonoBehaviour
    {
        public int SelectedPage { get; private set; } = 0;
        /// <summary>
        /// Ceiling division with a floor of one: 45 options at 22 per page gives 66 / 22 = 3 pages,
        /// and an empty list still counts as 1.
        /// </summary>
        public int TotalNumberOfPages { get { return Mathf.Max(1, (selectableOptions.Count + ItemsPerPage - 1) / ItemsPerPage); } }
        public bool IsFinished { get; private set; } = false;
        public bool WasNewOptionSelected { get; private set; } = false;
        /// <summary>
        /// Starts out holding the default option, so a dialog ended by Cancel returns that default.
        /// </summary>
        public string SelectedItem { get; private set; } = "";

        [Header("Dialog References")]
        [SerializeField] TextMeshProUGUI TitleText;
        [SerializeField] Button CancelButton;

        [Header("List")]
        [SerializeField] Button SelectButtonPrefab;
        [SerializeField] Transform ListParent;

        [Header("Page Selector")]
        [SerializeField] bool AlwaysShowPageSelector = true;
        [SerializeField] GameObject PageSelctorParent;
        [SerializeField] Button NextPageButton;
        [SerializeField] TextMeshProUGUI PageCounter;
        [SerializeField] Button PreviousPageButton;

        [SerializeField] int ItemsPerPage = 22;

        List<Button> listButtons = new();
        List<string> selectableOptions = new();

        /// <summary>
        /// Rebuilds the buttons for one zero-based page; with 45 options, page 2 runs from index 44
        /// to min(66, 45) = 45, showing only index 44, and the counter reads "03/03".
        /// </summary>
        void ShowPageOfEntries(int pageNumber)
        {
            void AddListing(string entry)
            {
                var newButton = Instantiate(SelectButtonPrefab, ListParent);
                newButton.GetComponentInChildren<TextMeshProUGUI>().text = entry;
                // Clicking an entry both records it and ends the wait in ShowSelectionDialog.
                newButton.onClick.AddListener(() =>
                {
                    SelectedItem = entry;
                    IsFinished = true;
                });

                listButtons.Add(newButton);
            }
            void ClearListing()
            {
                foreach (var b in listButtons)
                {
                    Destroy(b.gameObject);
                }
                listButtons.Clear();
            }
            void SetPageNumbers(int current, int total)
            {
                PageCounter.text = $"{current:00}/{total:00}";
            }

            ClearListing();

            // Add entries for current page
            int firstItemIndex = pageNumber * ItemsPerPage;
            var lastItemIndex = Mathf.Min(firstItemIndex + ItemsPerPage, selectableOptions.Count); 
            for(int i = firstItemIndex; i < lastItemIndex; i++)
            {
                AddListing(selectableOptions[i]);
            }

            SetPageNumbers(1 + pageNumber, TotalNumberOfPages);
        }

        /// <summary>
        /// The options shown are the enum's member names, and the returned name is parsed back with
        /// Enum.Parse, so Cancel yields defaultOption.
        /// </summary>
        public async UniTask<T> ShowSelectionDialog<T>(string title, T defaultOption) where T : Enum
        {
            var names = Enum.GetNames(typeof(T));
            var result = await ShowSelectionDialog(title, names, defaultOption.ToString());

            return (T)Enum.Parse(typeof(T), result);
        }

        public async UniTask<T> ShowSelectionDialog<T>(string title, Dictionary<string, T> options, T defaultValue)
        {
            // Builds a reverse lookup from value to label to find the default's label; Add throws
            // if two labels share a value, and the indexer below throws if defaultValue is not
            // among the values.
            var strToEnum = new Dictionary<T, string>();
            foreach (var kvp in options)
            {
                strToEnum.Add(kvp.Value, kvp.Key);
            }
            var result = await ShowSelectionDialog(title, options.Keys, strToEnum[defaultValue]);

            // Maps the chosen label back to its value, which is the default's value when Cancel
            // was pressed.
            return options[result];
        }

        public async UniTask<string> ShowSelectionDialog(string title, IEnumerable<string> options, string defaultOption)
        {
            TitleText.text = title;

            // Resets the flag so a finished earlier call does not end this wait at once.
            IsFinished = false;
            SelectedItem = defaultOption;

            selectableOptions.Clear();
            selectableOptions.AddRange(options);
            // This amounts to AlwaysShowPageSelector or more than one page, so with the setting
            // off a single-page list hides the arrows and counter.
            bool shouldShowPageSelector = (AlwaysShowPageSelector || (!AlwaysShowPageSelector && (TotalNumberOfPages > 1)));

            SelectedPage = 0;
            ShowPageOfEntries(0);
            PageSelctorParent.SetActive(shouldShowPageSelector);

            // Handlers are added on each call and removed after the wait; the clamp keeps Next and
            // Previous within the pages that exist.
            NextPageButton.onClick.AddListener(() =>
            {
                SelectedPage += 1;
                SelectedPage = Mathf.Clamp(SelectedPage, 0, TotalNumberOfPages - 1);
                ShowPageOfEntries(SelectedPage);
            });

            PreviousPageButton.onClick.AddListener(() =>
            {
                SelectedPage -= 1;
                SelectedPage = Mathf.Clamp(SelectedPage, 0, TotalNumberOfPages - 1);
                ShowPageOfEntries(SelectedPage);
            });

            CancelButton.onClick.AddListener(() => IsFinished = true);

            gameObject.SetActive(true);
            // Destroying the dialog cancels this wait with an exception, and the cleanup below is
            // then skipped.
            await UniTask.WaitUntil(() => IsFinished, cancellationToken: this.GetCancellationTokenOnDestroy());

            // List entry buttons are not removed here; they stay until the next ShowPageOfEntries
            // destroys them.
            NextPageButton.onClick.RemoveAllListeners();
            PreviousPageButton.onClick.RemoveAllListeners();
            CancelButton.onClick.RemoveAllListeners();

            gameObject.SetActive(false);
            return SelectedItem;
        }
    }
}
