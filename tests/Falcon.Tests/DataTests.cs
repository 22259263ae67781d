/*
 * Loads every shipped data set through the game's own loaders and fails if any of them logs a
 * problem, then checks that names in one set resolve in the others. The loaders run in a fixed
 * order inside try, with a log handler attached only for that span. The later checks read the
 * static collections the loaders filled: the map to its factions, factions to vehicles, aircraft
 * to guns, database entries, loadouts and stores, and the Island mission back to the map, factions
 * and loadouts.
 */
using System.Collections.Generic;
using System.Linq;
using Falcon.Database;
using Falcon.Factions;
using Falcon.Game2;
using Falcon.Game2.Arena2;
using Falcon.Stores;
using Falcon.UniversalAircraft;
using Falcon.Vehicles;
using Falcon.Weapons;
using UnityEngine;
using Xunit;

namespace Falcon.Tests
{
    // The shipped data set, read by the game's own loaders, holds together the way the modes use it.
    public class DataTests
    {
        [Fact]
        public void TheShippedDataLoadsAndItsNamesPointAtEachOther()
        {
            List<string> problems = new List<string>();
            void Collect(string text, string stack, LogType type)
            {
                // Anything above plain Log level counts as a load problem, so warnings, errors,
                // asserts and exceptions all do; the stack trace is ignored.
                if (type != LogType.Log) problems.Add(text);
            }
            Application.logMessageReceived += Collect;
            try
            {
                MapLoader.LoadAllMaps();
                FactionLoader.LoadFactions();
                UniAircraftLoader.LoadAllAircraft();
                StoresLoader.LoadAllStores();
                VehicleLoader.LoadAllVehicles();
                DatabaseLoader.LoadAllDatabaseEntries();
                ArenaMissionLoader.LoadAllMissions();
                GunLoader.LoadAllGuns();
                LoadoutLoader.LoadAllLoadouts();
            }
            finally
            {
                // Unhooking in finally keeps the handler from outliving this test, even when a
                // loader throws.
                Application.logMessageReceived -= Collect;
            }
            // Checked before the cross-references, so a loader complaint fails with its own text
            // rather than as a missing key further down.
            Assert.Empty(problems);

            MapData map = MapLoader.Maps[MapLoader.DefaultMap];
            Assert.Equal("ActionIsland", map.Name);
            Assert.Contains(map.Airfields, a => a.Name == map.DefaultAirfield);
            Assert.NotEmpty(map.InstantAction.Strike);
            foreach (string faction in map.Factions.Blue.Concat(map.Factions.Red))
                Assert.True(FactionLoader.FactionsByName.ContainsKey(faction), faction);

            foreach (JFaction faction in FactionLoader.Factions)
            {
                // Every faction must offer a formation named Mechanized, and every unit in every
                // group of every formation must be a loaded vehicle.
                Assert.True(faction.FormationsByName.ContainsKey("Mechanized"), faction.Name);
                foreach (Formation formation in faction.Formations)
                    foreach (FormationElement element in formation.Groups)
                        Assert.True(VehicleLoader.Vehicles.ContainsKey(element.Unit), element.Unit);
            }

            foreach (UniAircraftData aircraft in UniAircraftLoader.Aircraft.Values)
            {
                Assert.True(GunLoader.GunData.ContainsKey(aircraft.Gun.Weapon), aircraft.Gun.Weapon);
                Assert.True(DatabaseLoader.Entries.ContainsKey(aircraft.Name), aircraft.Name);
                List<Loadout> loadouts = new List<Loadout>();
                // The method fills the list passed by ref and must report success for each
                // aircraft; each store in each of its loadouts must then name a loaded store.
                Assert.True(LoadoutLoader.TryGetAllLoadoutsForAircraft(aircraft.Name, ref loadouts), aircraft.Name);
                foreach (Loadout loadout in loadouts)
                    foreach (LoadedStore store in loadout.Stores)
                        Assert.True(StoresLoader.Stores.ContainsKey(store.Name), $"{aircraft.Name} {loadout.Name}: {store.Name}");
            }
            foreach (string loadout in new[] { "Clean", "Dogfight", "Air Superiority", "Strike", "Light Attack" })
                Assert.True(LoadoutLoader.TryGetLoadout("AV8B", loadout, out _), loadout);

            ArenaMission island = ArenaMissionLoader.Missions["Island"];
            Assert.Equal(map.Name, island.Map);
            Assert.True(FactionLoader.FactionsByName.ContainsKey(island.PlayerFaction));
            Assert.NotEmpty(island.PrimaryObjectives);
            // The mission's home base must be among its strategic targets and belong to the
            // player's faction.
            Assert.Contains(island.StrategicTargets, t => t.MapName == island.HomeBase && t.Faction == island.PlayerFaction);
            foreach (string aircraft in island.PlayerAircraft)
                Assert.True(LoadoutLoader.TryGetLoadout(aircraft, island.PlayerLoadout, out _), aircraft);
        }
    }
}
