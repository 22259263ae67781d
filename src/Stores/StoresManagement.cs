using System;
using System.Collections.Generic;
using Falcon.UniversalAircraft;
using Falcon.Weapons;
using UnityEngine;

namespace Falcon.Stores
{
    /// <summary>
    /// This class is responsible for maintaining the state of the aircraft's
    /// loaded stores, as well as the visual rep of the stores on the aircraft.
    /// 
    /// When mounted/mirrored, stores will be spawned on the set station index.
    /// </summary>
    public class StoresManagement : MonoBehaviour
    {
        // Loadouts
        [NonSerialized] string _lastLoadoutName = "Clean";
        /// <summary>
        /// Kept outside serialization, so it always starts as "Clean" and only changes once a
        /// loadout has finished loading.
        /// </summary>
        public string LastLoadoutName { get { return _lastLoadoutName; } private set { _lastLoadoutName = value; } }

        public string AircraftName = "";
        public string StartingLoadout = "Clean";
        // Includes pylon and hardpoint.
        public int StationCount;
        [SerializeField] List<Station> stations = new List<Station>();
        Loadout loadout = new Loadout();
        public bool InitializeWithLoadout = false;
        public Action OnLoadoutLoaded;

        /// <summary>
        /// Every map below is keyed by station number; the sorted order makes iteration run from
        /// the lowest station to the highest.
        /// </summary>
        public SortedDictionary<int, List<Store>> StationToSpawnedStore { get; private set; }
        public SortedDictionary<int, Launcher> StationToLaunchers { get; private set; }
        public SortedDictionary<int, Station> Stations { get; private set; }
        public Dictionary<string, AllowedStore> AllowedStores { get; private set; }
        public bool AreStoresLoaded { get; private set; } = false;
        public UniAircraft OwnShip { get; private set; }

        void Awake()
        {
            // The fuel system on this aircraft is reached through OwnShip, so loading a loadout
            // needs this component to sit under a UniAircraft.
            OwnShip = GetComponentInParent<UniAircraft>();

            // Store management should be deterministic, and should not rely on other components to run in a certain
            // order (like Unity lifecycle methods).
            // We need to initialize the stations in Awake, as some initializations depend on stations being initialized first.
            //  ex: Ordnance manager
            InitializeStations();
        }


        void Start()
        {
            if (InitializeWithLoadout) { LoadLoadout(StartingLoadout); }
        }

        /// <summary>
        /// Manual setup of station information.
        /// </summary>
        public void InitializeStations(List<Station> stations)
        {
            // The list is copied, so later edits to the caller's list leave these stations
            // unchanged.
            this.stations = new List<Station>(stations);

            InitializeStations();
        }

        public void InitializeStations()
        {
            // Rebuilding these maps drops any record of spawned stores and launchers without
            // destroying them, so unload first if stores are already spawned.
            StationToSpawnedStore = new SortedDictionary<int, List<Store>>();
            StationToLaunchers = new SortedDictionary<int, Launcher>();
            Stations = new SortedDictionary<int, Station>();

            // Store station mappings.
            foreach (Station station in stations) { Stations.Add(station.StationNumber, station); }

            // Tie aircraft name key to a list of store names on this station.
            AllowedStores = new Dictionary<string, AllowedStore>();
            List<AllowedStore> allowedStoresForAircraft = new List<AllowedStore>();
            // If no entry exists for AircraftName, AllowedStores stays empty and every launcher
            // model path resolves to an empty string.
            if (LoadoutLoader.TryGetAllowedStoresForAircraft(AircraftName, ref allowedStoresForAircraft))
            {
                // Create a map from Store name => allowedStore info.
                foreach (AllowedStore allowedStore in allowedStoresForAircraft)
                {
                    // Add throws on a duplicate store name, so each store may appear only once in
                    // an aircraft's allowed list.
                    AllowedStores.Add(allowedStore.Store, allowedStore);
                }
            }

        }


        /// <summary>
        /// This method is called through the PreFlight menu.
        /// </summary>
        /// <param name="loadoutName"></param>
        public void LoadLoadout(string loadoutName)
        {
            // An unknown loadout name falls back to the clean loadout and logs a warning instead
            // of failing.
            if (!LoadoutLoader.TryGetLoadout(AircraftName, loadoutName, out loadout)) {
                loadout = Loadout.GetCleanLoadout();
                Debug.LogWarning("StoresManagement: Could not find loadout \"" + loadoutName + "\", using default \"Clean\" instead.");
            }

            LoadLoadout(loadout);
        }

        public void LoadLoadout(Loadout loadout)
        {
            // Stores are loaded before anything is spawned, because the weapon check and
            // SpawnStore below depend on them.
            StoresLoader.LoadAllStoresSafe();

            // Unloading must come before the pylons are hidden and fuel is reset, otherwise stores
            // from the previous loadout would remain attached.
            UnloadAllStores();

            foreach (Station station in Stations.Values)
            {
                if (station.HidePylonWhenUnloaded && station.Pylon != null)
                {
                    station.Pylon.SetActive(false);
                }

            }


            // External tanks are cleared before the normalized fuel is set; tanks from the loaded
            // stores are added again as each one spawns.
            OwnShip.Fuel.ExternalTanks.Clear();
            OwnShip.Fuel.SetNormalizedFuel(loadout.NormalizedFuel);

            foreach (LoadedStore store in loadout.Stores)
            {
                // Stores on station numbers that this aircraft lacks are skipped without any
                // warning.
                if (Stations.ContainsKey(store.Station))
                {
                    bool isWeapon = StoresLoader.IsWeapon(store.Name);
                    // Despite its name, this is true when no launcher exists yet on the station,
                    // so only the first weapon entry for a station creates the launcher.
                    bool isLauncherAlreadySpawned = !StationToLaunchers.ContainsKey(store.Station);

                    if (isWeapon & isLauncherAlreadySpawned)
                    {
                        // Mount the launcher of a station, but don't spawne any weapons in it yet.
                        // Any loaded weapons will be added to the launcher (in LoadStoreOnStation)
                        Launcher launcher = new Launcher(Stations[store.Station].FireOrder);
                        launcher.AttachToParent(Stations[store.Station].StationReference);

                        // Spawn the launcher model, but only if this is not a hardpoint (we assume hardpoint pylon == launcher)
                        if (!Stations[store.Station].IsHardpoint)
                        {
                            // The launcher model is chosen from the count in the first weapon
                            // entry for the station. For example, a count of 2 looks up
                            // LauncherModelPaths[2].
                            launcher.SpawnModel(GetLauncherModelPath(store.Name, store.Count));

                            if (Stations[store.Station].IsMirrored)
                            {
                                launcher.MirrorMounts();
                            }
                        }

                        // Need to set it active here, some launchers have shared pylons.
                        // Ex: AIM9x can mount as an AMRAAM rack.
                        if (Stations[store.Station].Pylon != null)
                        {
                            Stations[store.Station].Pylon.SetActive(true);
                        }


                        StationToLaunchers.Add(store.Station, launcher);
                    }

                    // Spawn in some number of stores for this station.
                    for (int i = 0; i < store.Count; i++)
                    {
                        // Each unit of Count spawns a separate store, so a count of 3 adds three
                        // Store objects to the station list.
                        LoadStoreOnStation(store.Name, store.Station, Stations[store.Station].IsHardpoint);
                    }
                }
            }

            // This is recorded only after every store has spawned, so listeners of OnLoadoutLoaded
            // see the final name.
            LastLoadoutName = loadout.Name;
            OnLoadoutLoaded?.Invoke();
        }

        public void UnloadAllStores()
        {
            foreach (KeyValuePair<int, List<Store>> pair in StationToSpawnedStore)
            {
                if (pair.Value != null)
                {
                    DestroyAllStoresOnStation(pair.Key);

                }
            }

            // Lists are cleared only after their stores are destroyed; clearing first would leave
            // those GameObjects alive with nothing pointing to them.
            StationToSpawnedStore.Clear();


            foreach (Launcher launcher in StationToLaunchers.Values)
            {
                launcher.Clear();
            }

            StationToLaunchers.Clear();
        }

        /// <summary>
        /// The total counts only spawned stores, not launchers or pylons. Null entries are skipped.
        /// </summary>
        public float GetTotalWeight()
        {
            float weight = 0.0f;
            foreach (List<Store> stores in StationToSpawnedStore.Values)
            {
                foreach (Store store in stores)
                {
                    if (store == null) { continue; }
                    weight += store.StoreData.Store.Mass;
                }
            }

            return weight;
        }

        public Dictionary<string, int> GetLoadedStoreCounts()
        {
            Dictionary<string, int> storeCounts = new Dictionary<string, int>();

            foreach (List<Store> stores in StationToSpawnedStore.Values)
            {
                foreach (Store store in stores)
                {
                    if (store == null) { continue; }
                    // Counts are grouped by display name, so different stores that share a display
                    // name add to one count.
                    string storeName = store.StoreData.Store.DisplayName;

                    if (storeCounts.ContainsKey(storeName))
                    {
                        storeCounts[storeName] += 1;
                    }
                    else
                    {
                        storeCounts.Add(storeName, 1);
                    }
                }
            }

            return storeCounts;
        }

        void LoadStoreOnStation(string storeName, int stationIndex, bool isHardpoint)
        {
            Station station = Stations[stationIndex];

            // A station without a reference transform silently gets no store, and no fuel tank.
            if (station.StationReference == null) { return; }

            Store store = StoresLoader.SpawnStore(storeName);

            if (store != null)
            {
                Launcher launcher;
                // If the station has a launcher, the store is added to it as a munition and
                // mounted through it; otherwise it attaches straight to the station.
                if (StationToLaunchers.TryGetValue(stationIndex, out launcher))
                {
                    Munition munition = store.GetComponent<Munition>();

                    launcher.AddWeapon(munition);

                    IAttachable attachable = store.GetComponent<IAttachable>();

                    // Parent store to a mount in the launcher.
                    launcher.AttachStore(attachable, isHardpoint);
                }
                else
                {
                    store.GetComponent<IAttachable>().AttachToParent(station.StationReference);
                }

                if(store.StoreData.HasFuel)
                {
                    // Each fuel-bearing store adds its own tank at full level (1.0).
                    OwnShip.Fuel.AddExternalTank(store.StoreData.Fuel.FuelWeight, 1.0f);
                }

                AddStoreToStation(stationIndex, store);

            }
            else
            {
                Debug.LogWarning(string.Format("Failed to find spawn {0} on station {1}!", storeName, stationIndex));
                return;
            }
        }

        public void RemoveStoreFromStation(Store store)
        {
            foreach (KeyValuePair<int, List<Store>> pair in StationToSpawnedStore)
            {
                // Removes only the first match, then stops searching.
                if (pair.Value.Remove(store))
                {
                    break; // Stop checking stations after removing the store.
                }
                else
                {
                    continue; // Continue checking stations for the store.
                }
            }
        }

        public Station GetStationInfo(int stationIndex)
        {
            if (!Stations.ContainsKey(stationIndex)) { return null; }

            return Stations[stationIndex];
        }

        /// <summary>
        /// Authoring may be incorrect, in that a we may have not specified all of the possible loadouts in the
        /// allowed stores.
        /// 
        /// In that case, we don't spawn the launcher, and it acts as an empty pylon.
        /// </summary>
        string GetLauncherModelPath(string storeName, int count)
        {
            if (AllowedStores.ContainsKey(storeName) &&
                AllowedStores[storeName].LauncherModelPaths.ContainsKey(count))
            {
                return AllowedStores[storeName].LauncherModelPaths[count];
            } else
            {
                return "";
            }
        }

        /// <summary>
        /// Creates the station's list on first use, so a station with no spawned stores has no key
        /// here.
        /// </summary>
        void AddStoreToStation(int stationIndex, Store store)
        {
            if (!StationToSpawnedStore.ContainsKey(stationIndex)) { StationToSpawnedStore.Add(stationIndex, new List<Store>()); }

            StationToSpawnedStore[stationIndex].Add(store);
        }



        void DestroyAllStoresOnStation(int stationIndex)
        {
            if (!StationToSpawnedStore.ContainsKey(stationIndex)) { return; }

            foreach (Store store in StationToSpawnedStore[stationIndex])
            {
                if (store == null) { continue; }
                Destroy(store.gameObject);
            }
        }


    }
}
