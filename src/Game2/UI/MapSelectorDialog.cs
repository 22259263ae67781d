/*
 * Runs a paged map picker as an awaitable dialog. ShowMapSelectDialog loads all maps, keeps those
 * marked selectable, renders the first page and previews the map passed in, then waits until
 * Select or Cancel is pressed. The list buttons and page arrows work through SelectMap and
 * ShowPageOfListOfEntries, which share mapButtons, selectableMaps and selectedPage. The name of
 * the chosen map is kept in LastSelectedMap and returned when the wait ends.
 */
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Falcon.Game2.UI
{
    public class MapSelectorDialog : MonoBehaviour
    {
        /// <summary>
        /// Holds the Name, not the DisplayName, of the map most recently previewed, and this is the
        /// value the dialog returns.
        /// </summary>
        public string LastSelectedMap { get; private set; } = "";

        [SerializeField] int MapsPerPage = 10;

        [Header("Page Selector")]
        [SerializeField] Button NextPageButton;
        [SerializeField] TextMeshProUGUI PageCounter;
        [SerializeField] Button PreviousPageButton;

        [Header("Map List")]
        [SerializeField] Button MapButtonPrefab;
        [SerializeField] Transform MapListParent;

        [Header("Selected Map Info")]
        [SerializeField] TextMeshProUGUI MapName;
        [SerializeField] TextMeshProUGUI Description;
        [SerializeField] Image Thumbnail;
        [SerializeField] Button SelectMapButton;
        [SerializeField] Button CancelButton;

        List<Button> mapButtons = new();
        List<MapData> selectableMaps = new();
        int selectedPage = 0;

        /// <summary>
        /// Records the map as the current choice and fills the info panel with its display name,
        /// description and thumbnail.
        /// </summary>
        void SelectMap(MapData map)
        {
            LastSelectedMap = map.Name;

            MapName.text = map.DisplayName;
            Description.text = map.Description;

            var thumbnail = Resources.Load<Sprite>(map.ThumbnailPath);
            // A missing sprite makes the image fully transparent instead of clearing it, so any
            // sprite it held before stays assigned but unseen.
            if (thumbnail != null)
            {
                Thumbnail.color = Color.white;
                Thumbnail.sprite = thumbnail;
            }
            else
            {
                Thumbnail.color = new Color(1,1,1,0);
            }
        }

        /// <summary>
        /// Rebuilds the list for one zero-based page with up to MapsPerPage buttons; with 23 maps
        /// at 10 per page, page 2 runs from index 20 to min(30, 23) = 23, showing indices 20 to 22,
        /// and the counter reads "03/03".
        /// </summary>
        void ShowPageOfListOfEntries(int pageNumber)
        {
            void AddListing(MapData mapData)
            {
                var newButton = Instantiate(MapButtonPrefab, MapListParent);
                var buttonText = newButton.GetComponentInChildren<TextMeshProUGUI>();
                buttonText.text = mapData.DisplayName;
                newButton.onClick.AddListener(() => 
                {
                    LastSelectedMap = mapData.Name;
                    SelectMap(mapData);
                });

                mapButtons.Add(newButton);
            }
            void ClearListing()
            {
                foreach (var b in mapButtons)
                {
                    Destroy(b.gameObject);
                }
                mapButtons.Clear();
            }
            void SetPageNumbers(int current, int total)
            {
                PageCounter.text = $"{current:00}/{total:00}";
            }

            // Every button from the previous page is destroyed first; without this, pages would
            // pile up under MapListParent.
            ClearListing();

            // Add entries for current page
            int firstItemIndex = pageNumber * MapsPerPage;
            var lastItemIndex = Mathf.Min(firstItemIndex + MapsPerPage, selectableMaps.Count); 
            for (int i = firstItemIndex; i < lastItemIndex; i++)
            {
                AddListing(selectableMaps[i]);
            }

            SetPageNumbers(pageNumber + 1, GetTotalNumberOfPages());
        }

        int GetTotalNumberOfPages()
        {
            // Ceiling division with a floor of one: 23 maps at 10 per page gives 32 / 10 = 3, and
            // zero maps gives 0, raised to 1 so the counter reads "01/01" and the clamp's upper
            // bound stays at 0.
            return Mathf.Max(1, (selectableMaps.Count + MapsPerPage - 1) / MapsPerPage);
        }
        
        /// <summary>
        /// alreadySelectedMap must be a key in MapLoader.Maps, because it is looked up there to
        /// fill the preview; Cancel also returns it unchanged.
        /// </summary>
        public async UniTask<string> ShowMapSelectDialog(string alreadySelectedMap)
        {
            var isFinished = false;

            LastSelectedMap = alreadySelectedMap;
            MapLoader.LoadAllMapsSafe();
            selectableMaps.Clear();

            foreach (var map in MapLoader.Maps.Values)
            {
                if (map.IsSelectable == true)
                {
                    selectableMaps.Add(map);
                }
            }

            // Each call starts again on the first page, whatever page the previous call ended on.
            selectedPage = 0;
            ShowPageOfListOfEntries(0);

            SelectMap(MapLoader.Maps[alreadySelectedMap]);

            // Handlers are added on every call and removed after the wait, so they do not stack up
            // across calls; the clamp makes Next on the last page and Previous on the first
            // re-render the same page.
            NextPageButton.onClick.AddListener(() =>
            {
                selectedPage += 1;
                selectedPage = Mathf.Clamp(selectedPage, 0, GetTotalNumberOfPages() - 1);
                ShowPageOfListOfEntries(selectedPage);
            });

            PreviousPageButton.onClick.AddListener(() =>
            {
                selectedPage -= 1;
                selectedPage = Mathf.Clamp(selectedPage, 0, GetTotalNumberOfPages() - 1);
                ShowPageOfListOfEntries(selectedPage);
            });

            SelectMapButton.onClick.AddListener(() => isFinished = true);
            // Cancel and Select both end the wait; cancel restores alreadySelectedMap so it is
            // returned.
            CancelButton.onClick.AddListener(() =>
            {
                LastSelectedMap = alreadySelectedMap;
                isFinished = true;
            });

            gameObject.SetActive(true);
            // If the component is destroyed during the wait, the token cancels it and the method
            // ends with a cancellation exception, so the cleanup and return below do not run.
            await UniTask.WaitUntil(() => isFinished, cancellationToken: this.GetCancellationTokenOnDestroy());

            // The map list buttons are left in place here and stay under MapListParent until the
            // next ShowPageOfListOfEntries destroys them.
            NextPageButton.onClick.RemoveAllListeners();
            PreviousPageButton.onClick.RemoveAllListeners();
            SelectMapButton.onClick.RemoveAllListeners();
            CancelButton.onClick.RemoveAllListeners();
            gameObject.SetActive(false);

            return LastSelectedMap;
        }

    }
}
