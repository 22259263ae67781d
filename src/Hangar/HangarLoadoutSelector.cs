/*
 * Lists an aircraft's preset loadouts in a dropdown and applies the chosen one. InitializeSelector
 * must run first: it fills the dropdown from the loader and applies the first preset, and later
 * dropdown changes call SelectLoadout. Applying a preset unloads the aircraft's stores, loads the
 * preset by name, rebuilds the station text and exposes the preset through Loadout.
 */
using System.Collections.Generic;
using System.Text;
using Falcon.Stores;
using TMPro;
using UnityEngine;

namespace Falcon.Hangar
{
    public class HangarLoadoutSelector : MonoBehaviour
    {
        [SerializeField] private TMP_Dropdown presetSelector;
        [SerializeField] private TextMeshProUGUI loadoutTextBox;

        public Loadout Loadout { get; private set; } = new ();

        private StoresManagement aircraftStores;

        private List<string> loadoutOptions = new();
        /// <summary>
        /// Kept in the same order as loadoutOptions, so one dropdown index selects both the
        /// matching name and the matching Loadout object.
        /// </summary>
        private List<Loadout> allLoadouts = new();

        private Dictionary<int, LoadedStore> loadedStationToStores = new Dictionary<int, LoadedStore>();
        private StringBuilder builder = new StringBuilder();

        private void Awake()
        {
            presetSelector.onValueChanged.AddListener(SelectLoadout);
        }

        private void OnDestroy()
        {
            presetSelector.onValueChanged.RemoveListener(SelectLoadout);
        }

        public void InitializeSelector(StoresManagement stores)
        {
            aircraftStores = stores;

            if (LoadoutLoader.TryGetAllLoadoutsForAircraft(stores.AircraftName, ref allLoadouts))
            {
                loadoutOptions.Clear();
                foreach (var loadout in allLoadouts)
                {
                    loadoutOptions.Add(loadout.Name);
                }

                presetSelector.ClearOptions();
                presetSelector.AddOptions(loadoutOptions);
            }

            // Applies the first preset so the aircraft and Loadout match the dropdown's initial
            // entry.
            if (aircraftStores != null && loadoutOptions.Count > 0)
            {
                // Unloading first keeps stores from the previous loadout from staying on the
                // aircraft.
                aircraftStores.UnloadAllStores();
                aircraftStores.LoadLoadout(loadoutOptions[0]);
                FillLoadoutDisplay(allLoadouts[0]);

                Loadout = allLoadouts[0];
            }
        }

        public void SelectLoadout(int selectedLoadoutIndex)
        {
            // Indices past the known options are ignored, as is any call made before
            // InitializeSelector has set the stores.
            if (selectedLoadoutIndex < loadoutOptions.Count && aircraftStores != null)
            {
                aircraftStores.UnloadAllStores();
                aircraftStores.LoadLoadout(loadoutOptions[selectedLoadoutIndex]);
                FillLoadoutDisplay(allLoadouts[selectedLoadoutIndex]);

                Loadout = allLoadouts[selectedLoadoutIndex];
            }
        }

        private void FillLoadoutDisplay(Loadout loadout)
        {
            builder.Clear();
            loadedStationToStores.Clear();
            foreach(var store in loadout.Stores)
            {
                // Add throws if two stores in the loadout share a station.
                loadedStationToStores.Add(store.Station, store);
            }

            // Stations in store data are numbered from 1, hence stationIndex + 1, and stores on
            // stations above StationCount are not listed. With 3 stations and one store on station
            // 2, the tab-separated lines read "1 ---", "2 name count", "3 ---".
            for(int stationIndex = 0; stationIndex < aircraftStores.StationCount; stationIndex++)
            {
                if (loadedStationToStores.ContainsKey(stationIndex + 1))
                {
                    LoadedStore activeStore = loadedStationToStores[stationIndex + 1];
                    string storeDisplayName = StoresLoader.GetStoreDisplayName(activeStore.Name);

                    builder.AppendLine($"{stationIndex + 1}\t{storeDisplayName}\t{activeStore.Count}");
                }
                else
                {
                    builder.AppendLine($"{stationIndex + 1}\t---");
                }
            }

            loadoutTextBox.text = builder.ToString();
        }
    }

}
