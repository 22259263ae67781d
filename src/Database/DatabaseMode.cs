/*
 * Drives the unit database screen: it loads the data tables, wires the category buttons, filter
 * bars and unit selector to its own handlers, then waits until the return button is pressed.
 * Choosing a category or filter rebuilds the filtered entry list and shows its first page;
 * choosing a unit destroys whatever model is on display, spawns the new one at a spot from
 * DatabasePositions, fills in the name and description, and asks the statistics panel for matching
 * stats. Positions must be assigned before any unit is displayed, and each spawned model is framed
 * by the camera through its Viewable component.
 */
using Cysharp.Threading.Tasks;
using Falcon.Cameras;
using Falcon.Database.UI;
using Falcon.Factions;
using Falcon.Stores;
using Falcon.UI;
using Falcon.UniversalAircraft;
using Falcon.Vehicles;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Falcon.Database
{
    public class DatabaseMode : MonoBehaviour
    {
        /// <summary>
        /// Picks which of the two cart objects ShowCart shows and whose attach point it returns.
        /// </summary>
        enum CartSize
        {
            Small,
            Medium,
            Large
        }

        [Header("References")]
        public DatabaseCamera DatabaseCamera;
        public DatabaseCategoryBar CategoryBar;
        public DatabaseUnitSelector UnitSelector;
        public DatabaseStatistics Statistics;
        [Header("Filter Bars")]
        public List<DatabaseFilterBar> FilterBars = new();

        [Header("Main Buttons")]
        public Button ReturnToMenuButton;

        [Header("Main Display")]
        public TextMeshProUGUI ObjectName;
        public TextMeshProUGUI Description;

        [Header("Category Buttons")]
        public Button FixedWingCategoryButton;
        public Button AirDefenseCategoryButton;
        public Button MunitionCategoryButton;
        public Button RotaryWingCategoryButton;
        public Button VehicleCategoryButton;
        public Button SeaCategoryButton;

        [Header("Carts")]
        public GameObject CartMedium;
        public Transform CartMediumAttach;
        public GameObject CartLarge;
        public Transform CartLargeAttach;

        /// <summary>
        /// Each holds the most recently spawned model of its kind; the Unload methods destroy
        /// through these and never reset them, relying on Unity treating a destroyed object as
        /// equal to null.
        /// </summary>
        [Header("Loaded Runtime Objects")]
        public JVehicle loadedVehicle;
        public UniAircraft loadedAircraft;
        /// <summary>
        /// Kept apart from loadedAircraft so each aircraft kind can be unloaded on its own.
        /// </summary>
        public UniAircraft loadedFancyAircraft;
        public Munition loadedMunition;

        [Header("Filled at Runtime")]
        public DatabasePositions Positions;
        public DatabaseCategory ActiveCategory { get; private set; }
        public string ActiveFilter { get; private set; } = "All";

        /// <summary>
        /// Entries of the active category that pass the active filter, rebuilt by
        /// PopulateUnitSelector and paged by ShowPageOfListOfEntries.
        /// </summary>
        List<DatabaseEntry> activeEntries = new();
        
        public async UniTask RunDatabaseMode(DatabasePositions positions, LoadingScreen loadingScreen)
        {
            // The loaders run before any unit is displayed, because DisplaySelectedUnit and the
            // spawn helpers look units up in their tables.
            loadingScreen.SetProgress(1f, "Loading Entries");
            DatabaseLoader.LoadAllDatabaseEntriesSafe();
            UniAircraftLoader.LoadAllAircraft();
            VehicleLoader.LoadAllVehicles();

            // Assigned before anything is spawned, since every Load method positions its model
            // from these transforms.
            Positions = positions;

            // Both carts share the munition spot; the large cart is hidden here and LoadMunition
            // later shows the one it needs.
            SetCartPositions(Positions.Munition.position, Positions.Munition.rotation);
            ShowCart(CartSize.Large, false);

            FixedWingCategoryButton.onClick.AddListener(() => SetActiveCategory(DatabaseCategory.FixedWing));
            AirDefenseCategoryButton.onClick.AddListener(() => SetActiveCategory(DatabaseCategory.AirDefense));
            MunitionCategoryButton.onClick.AddListener(() => SetActiveCategory(DatabaseCategory.Munition));
            RotaryWingCategoryButton.onClick.AddListener(() => SetActiveCategory(DatabaseCategory.RotaryWing));
            VehicleCategoryButton.onClick.AddListener(() => SetActiveCategory(DatabaseCategory.Vehicle));
            SeaCategoryButton.onClick.AddListener(() => SetActiveCategory(DatabaseCategory.Sea));

            foreach(DatabaseFilterBar filterBar in FilterBars)
            {
                // filterBar is the loop variable, so each handler captures its own bar and reports
                // that bar's selection.
                filterBar.OnFilterUpdated += () => SetActiveFilter(filterBar.SelectedFilter);
            }
            // The selector only signals; the chosen name is read back from LastSelectedUnit.
            UnitSelector.OnUnitSelected += () => DisplaySelectedUnit(UnitSelector.LastSelectedUnit);

            // FixedWing is set first because DisplaySelectedUnit chooses what to spawn from
            // ActiveCategory, not from the entry's own category.
            SetActiveCategory(DatabaseCategory.FixedWing);
            PopulateUnitSelector();
            // This default must exist in the database, since DisplaySelectedUnit indexes Entries
            // directly and throws on an unknown name.
            DisplaySelectedUnit("AV8B");

            // Forget starts the close without awaiting it, so the screen is usable while the
            // loading screen goes away.
            loadingScreen.Close(false).Forget();

            // The returned task completes when the return button sets this flag, or is cancelled
            // when this component is destroyed.
            bool isFinished = false;
            ReturnToMenuButton.onClick.AddListener(() => isFinished = true);
            await UniTask.WaitUntil(() => isFinished, cancellationToken: this.GetCancellationTokenOnDestroy());
        }

        /// <summary>
        /// Clears only the kind chosen by isFancy and leaves the other aircraft alone; LoadAircraft
        /// calls this before spawning that same kind.
        /// </summary>
        public void UnloadAircraft(bool isFancy)
        {
            // The camera track is cleared first so the camera stops following a transform that is
            // about to be destroyed.
            DatabaseCamera.Track = null;
            if (!isFancy && loadedAircraft != null)
            {
                Destroy(loadedAircraft.gameObject);
            }

            if (isFancy && loadedFancyAircraft != null)
            {
                Destroy(loadedFancyAircraft.gameObject);
            }
        }

        public void UnloadVehicle()
        {
            DatabaseCamera.Track = null;
            if (loadedVehicle != null)
            {
                Destroy(loadedVehicle.gameObject);
            }
        }

        public void UnloadMunition()
        {
            DatabaseCamera.Track = null;
            // Hides both carts, since show is false; the Medium size only picks the returned
            // attach point, which is discarded here.
            ShowCart(CartSize.Medium, false);
            if (loadedMunition != null)
            {
                Destroy(loadedMunition.gameObject);
            }
        }

        public void UnloadFancyAircraft()
        {
            DatabaseCamera.Track = null;
            if (loadedFancyAircraft != null)
            {
                Destroy(loadedFancyAircraft.gameObject);
            }
        }

        /// <summary>
        /// Destroys every displayed model and hides the carts, so each newly displayed unit starts
        /// from an empty stage.
        /// </summary>
        public void UnloadLoadedObject()
        {
            DatabaseCamera.Track = null;
            ShowCart(CartSize.Medium, false);
            if (loadedAircraft != null)
            {
                Destroy(loadedAircraft.gameObject);
            }

            if (loadedVehicle != null)
            {
                Destroy(loadedVehicle.gameObject);
            }

            if (loadedMunition != null)
            {
                Destroy(loadedMunition.gameObject);
            }

            if (loadedFancyAircraft != null)
            {
                Destroy(loadedFancyAircraft.gameObject);
            }
        }

        /// <summary>
        /// Changing category resets the filter to All, since only the new category's filter bar
        /// stays visible, and then shows the first page of the new list.
        /// </summary>
        public void SetActiveCategory(DatabaseCategory category)
        {
            CategoryBar.ShowFiltersForCategory(category);
            ActiveCategory = category;
            ActiveFilter = "All";
            PopulateUnitSelector();
            Debug.Log($"Category: {ActiveCategory} Filter: {ActiveFilter}");
        }

        public void SetActiveFilter(string filter)
        {
            ActiveFilter = filter;
            PopulateUnitSelector();
            Debug.Log($"Category: {ActiveCategory} Filter: {ActiveFilter}");
        }

        /// <summary>
        /// The entry is looked up before anything is unloaded, so an unknown name throws with the
        /// current display intact. Both switches go by ActiveCategory; RotaryWing and Sea spawn no
        /// model but still get stats.
        /// </summary>
        public void DisplaySelectedUnit(string unitName)
        {
            DatabaseEntry unitEntry = DatabaseLoader.Entries[unitName];
            
            UnloadLoadedObject();

            switch (ActiveCategory)
            {
                case DatabaseCategory.FixedWing:
                    LoadAircraft(unitName, unitEntry.IsFancy);
                    break;
                case DatabaseCategory.Vehicle:
                case DatabaseCategory.AirDefense:
                    LoadVehicle(unitName);
                    break;
                case DatabaseCategory.Munition:
                    LoadMunition(unitName, unitEntry.CartOffset);
                    break;
            }

            // The reveal tasks are not awaited, so the rest of the display fills in at once while
            // the text appears.
            ObjectName.text = unitEntry.DisplayName.ToLower();
            ObjectName.RevealTextWithDelay(50).Forget();
            // The Tactics heading is added only when that text is non-empty; with Tactics "" only
            // the Description heading and text are shown.
            Description.text = unitEntry.Tactics.Length > 0 ? $"<b>Description</b>\n{unitEntry.Description}\n\n<b>Tactics</b>\n{unitEntry.Tactics}" : $"<b>Description</b>\n{unitEntry.Description}";
            Description.RevealTextWithDelay(5).Forget();

            switch (ActiveCategory)
            {
                case DatabaseCategory.FixedWing:
                case DatabaseCategory.RotaryWing:
                    Statistics.ShowStatsForAircraft(unitName);
                    break;
                case DatabaseCategory.Munition:
                    Statistics.ShowStatsForStore(unitName);
                    break;
                case DatabaseCategory.Vehicle:
                case DatabaseCategory.AirDefense:
                case DatabaseCategory.Sea:
                    Statistics.ShowStatsForVehicle(unitName);
                    break;
            }

            UnitSelector.SetUnitDirectory(unitEntry.Category, unitEntry.Filter, unitEntry.DisplayName);
        }
        
        /// <summary>
        /// Rebuilds activeEntries in the order EntriesByCategory holds them, which is file load
        /// order; an empty filter string counts as All, and the first page is always shown.
        /// </summary>
        void PopulateUnitSelector()
        {
            activeEntries.Clear();
            foreach (DatabaseEntry entry in DatabaseLoader.EntriesByCategory[ActiveCategory])
            {
                // Ignore the filter if filter is the default filter
                if (ActiveFilter.Length == 0 || ActiveFilter == "All" || ActiveFilter == entry.Filter)
                {
                    activeEntries.Add(entry);
                }
            }

            ShowPageOfListOfEntries(activeEntries, 0);
        }

        void ShowPageOfListOfEntries(List<DatabaseEntry> entries, int pageNumber)
        {
            UnitSelector.ClearListing();

            // Integer division plus one: with 25 entries and 10 per page, 25 / 10 + 1 gives 3
            // pages, and page index 2 covers entries 20 to 24, with Min stopping endIndex at the
            // list's end.
            int totalNumberOfPages = entries.Count / UnitSelector.MaxItemsPerPage + 1;

            int startIndex = pageNumber * UnitSelector.MaxItemsPerPage;
            int endIndex = Mathf.Min(startIndex + UnitSelector.MaxItemsPerPage, entries.Count);

            for (int i = startIndex; i < endIndex; i++)
                UnitSelector.AddListing(entries[i].Name, entries[i].DisplayName);

            // Page numbers are shown one-based, so page index 0 is displayed as 1.
            UnitSelector.SetPageNumbers(pageNumber + 1, totalNumberOfPages);
        }

        /// <summary>
        /// Every vehicle is one generic prefab that InitializeVehicle turns into the named unit,
        /// given a new JFaction.
        /// </summary>
        void LoadVehicle(string vehicleName)
        {
            UnloadVehicle();

            loadedVehicle = Instantiate(Resources.Load<JVehicle>("Vehicles/_Vehicle"), Positions.Vehicle.position, Positions.Vehicle.rotation);
            loadedVehicle.InitializeVehicle(vehicleName, new JFaction());
            SetCameraToTrack(loadedVehicle.transform);
        }

        void LoadMunition(string munitionName, float cartOffset)
        {
            UnloadMunition();
            // Munition data comes from StoresLoader; the lookup below indexes Stores directly, so
            // an unknown name throws.
            StoresLoader.LoadAllStoresSafe();

            // With that cutoff, a store of length 4.2 sits on the medium cart and one of exactly 5
            // on the large cart.
            Transform attachPoint;

            // Use the medium cart for stores shorter than 5 units, the large cart otherwise
            if (StoresLoader.Stores[munitionName].Store.Length < 5f)
                attachPoint = ShowCart(CartSize.Medium, true);
            else
                attachPoint = ShowCart(CartSize.Large, true);


            // Parented to the cart's attach point with local values kept, then moved forward by
            // CartOffset; an offset of 0.5 places it half a unit along the attach point's forward
            // axis.
            loadedMunition = Instantiate(Resources.Load<Munition>("Stores/_Munition"), attachPoint, false);
            loadedMunition.transform.localPosition = Vector3.forward * cartOffset;
            loadedMunition.InitializeStore(munitionName);

            SetCameraToTrack(loadedMunition.transform);

            // A second copy, parented to the munition so it is destroyed along with it, is
            // flattened into a shadow: it is placed 0.01 above the ground-clamped munition spot,
            // its Y scale is zero, and each of its meshes gets the shadow material.
            Munition loadedShadow = Instantiate(Resources.Load<Munition>("Stores/_Munition"), loadedMunition.transform, false);
            loadedShadow.InitializeStore(munitionName);
            loadedShadow.transform.position = Positions.Munition.position + Vector3.up * 0.01f;
            loadedShadow.transform.localScale = new Vector3(1, 0, 1);

            Material shadowMaterial = Resources.Load<Material>("Materials/ShadowDepthOffset");

            foreach (MeshRenderer smr in loadedShadow.GetComponentsInChildren<MeshRenderer>())
                smr.sharedMaterial = shadowMaterial;
        }

        /// <summary>
        /// Fancy aircraft need UniAircraftData for their spawn offset and pitch; without it nothing
        /// is spawned and the camera stays untracked, since UnloadLoadedObject already cleared it.
        /// </summary>
        void LoadAircraft(string aircraftName, bool isFancy)
        {
            UnloadAircraft(isFancy);

            // Check if aircraft is "fancy", i.e. have labels and special configurations in the database
            if (isFancy)
            {
                UniAircraftData aircraftData = UniAircraftLoader.GetAircraftData(aircraftName);

                if (aircraftData == null)
                    return;

                // Lowered by SpawnOffset and then pitched by -SpawnRotation about its own right
                // axis; an offset of 1.5 and a rotation of 10 spawn it 1.5 below the marker,
                // turned by -10 degrees.
                Vector3 adjustedPosition = new(Positions.AircraftPlayer.position.x, Positions.AircraftPlayer.position.y - aircraftData.SpawnOffset, Positions.AircraftPlayer.position.z);

                loadedFancyAircraft = UniAircraftLoader.SpawnAircraft(aircraftName, new JFaction(), PilotSkill.Rookie, adjustedPosition, Positions.AircraftPlayer.rotation, false);
                loadedFancyAircraft.transform.Rotate(Vector3.right * -aircraftData.SpawnRotation, Space.Self);

                // Both paths freeze the aircraft, bypass the pilot and zero the throttle, so the
                // model stays still on display.
                loadedFancyAircraft.IsPilotBypassed = true;
                loadedFancyAircraft.ForceFrozen = true;
                loadedFancyAircraft.FlightControls.Throttle = 0;

                SetCameraToTrack(loadedFancyAircraft.transform);
            }
            else
            {
                loadedAircraft = UniAircraftLoader.SpawnAircraft(aircraftName, new JFaction(), PilotSkill.Rookie, Positions.Aircraft.position, Positions.Aircraft.rotation, true);

                loadedAircraft.IsPilotBypassed = true;
                loadedAircraft.ForceFrozen = true;
                loadedAircraft.FlightControls.Throttle = 0;

                SetCameraToTrack(loadedAircraft.transform);
            }
        }

        /// <summary>
        /// Both carts share one pose, so switching between them in ShowCart leaves the munition in
        /// the same place.
        /// </summary>
        void SetCartPositions(Vector3 position, Quaternion rotation)
        {
            CartMedium.transform.position = position;
            CartLarge.transform.position = position;

            CartMedium.transform.rotation = rotation;
            CartLarge.transform.rotation = rotation;
        }

        /// <summary>
        /// Activates at most one cart: the one matching size when show is true, and none when show
        /// is false. The returned attach point depends only on size.
        /// </summary>
        Transform ShowCart(CartSize size, bool show)
        {
            CartMedium.SetActive(size == CartSize.Medium && show);
            CartLarge.SetActive(size == CartSize.Large && show);

            switch (size)
            {
                case CartSize.Medium:
                    return CartMediumAttach;
                case CartSize.Large:
                default:
                    return CartLargeAttach;
            }
        }

        /// <summary>
        /// The transform must carry a Viewable; the zoom range runs from its MinimumDistance to
        /// three times that, so 4 gives 4 to 12.
        /// </summary>
        void SetCameraToTrack(Transform viewableToTrack)
        {
            Viewable viewable = viewableToTrack.GetComponent<Viewable>();
            DatabaseCamera.SetCameraZoomLimits(viewable.MinimumDistance, viewable.MinimumDistance * 3f);
            DatabaseCamera.Track = viewable.ViewTarget;
        }
    }
}
