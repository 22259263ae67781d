/*
 * Drives the database screen through the headless player and reads back the lines that
 * UserInterface reports. The constructor runs before each test: it goes to the main menu, clicks
 * the database button and waits up to ten seconds for the DatabaseMode object and its stand
 * positions. The tests then click category, filter and listing buttons by name. They check the
 * listing and filter lines, the statistics text block, and the object DatabaseMode has placed on
 * the aircraft, vehicle or munition position.
 */
using System;
using System.Linq;
using Falcon.Audio;
using Falcon.Constants;
using Falcon.Database;
using Falcon.Game2;
using TMPro;
using UnityEngine;
using UnityEngine.Headless;
using UnityEngine.SceneManagement;
using Xunit;

namespace Falcon.Tests
{
    // The database from the main menu: categories, filters, the unit list, each kind of unit on its stand with its
    // statistics and description, and the way back to the menu.
    public class DatabaseJobTests : GameStartTest
    {
        /// <summary>
        /// Assigned inside the wait in the constructor. Unity's overloaded equality makes it
        /// compare equal to null once its scene is gone.
        /// </summary>
        DatabaseMode database;

        public DatabaseJobTests()
        {
            ToMainMenu();
            Assert.True(UserInterface.Click("DatabaseButton"));
            // Waiting on Positions as well as on the object means every test can read the stand
            // positions straight away.
            Assert.True(Player.RunUntil(() => (database = UnityEngine.Object.FindObjectOfType<DatabaseMode>()) != null && database.Positions != null, 10f));
            // Runs a further second of frames after the mode appears, before any test looks at the
            // screen.
            Player.RunSeconds(1f);
        }

        [Fact]
        public void TheDatabaseOpensOnTheHarrierAndReturnsToTheMainMenu()
        {
            Assert.Equal(GameState.Database, GameLogic.Instance.LastLoadedMode);
            // External audio is at zero while the database is open, and returning to the menu must
            // set it back to one.
            Assert.Equal(0f, AudioLevels.External.Volume);
            var shown = UserInterface.Lines();
            Assert.Contains("Directory: FixedWing / Attacker / AV-8B Harrier II", shown);
            Assert.Contains("PageCounter: 01/01", shown);
            // The aircraft category is shown first, with these three units in this order on a
            // single page.
            Assert.Equal(new[] { "AV-8B Harrier II", "F-5E Tiger II", "MiG-21bis" }, Listings());
            // The object name field shows the display name in lower case.
            Assert.Equal("av-8b harrier ii", database.ObjectName.text);
            Assert.StartsWith("<b>Description</b>\nSingle-engine V/STOL", database.Description.text);
            Assert.Contains("\n\n<b>Tactics</b>\nCarries bombs", database.Description.text);
            Assert.Contains("Max Nozzle Angle:", Statistics());
            // The loaded aircraft carries its data key as its name, is held frozen, and sits
            // exactly on the aircraft position.
            Assert.Equal("AV8B", database.loadedAircraft.name);
            Assert.True(database.loadedAircraft.ForceFrozen);
            Assert.Equal(database.Positions.Aircraft.position, database.loadedAircraft.transform.position);
            Assert.NotNull(database.loadedAircraft.GetComponent<Viewable>());

            Assert.True(UserInterface.Click("ReturnToMenuButton"));
            Assert.True(Player.RunUntil(() => UserInterface.Lines().Contains("[DatabaseButton] Database"), 10f));
            Assert.False(SceneManager.GetSceneByName(GameScenes.DatabaseMode).isLoaded);
            // A bare == is used because Unity's overloaded null check treats the destroyed
            // DatabaseMode as null, which Assert.Null would not.
            Assert.True(database == null);
            Assert.Equal(1f, AudioLevels.External.Volume);
            shown = UserInterface.Lines();
            foreach (string button in new[] { "ArenaButton", "QuickBattleButton", "DatabaseButton", "SettingsButton", "QuitButton" })
                Assert.Contains(shown, line => line.StartsWith($"[{button}]"));
        }

        [Fact]
        public void AVehicleStandsOnTheVehicleSpotWithItsStatistics()
        {
            Assert.True(UserInterface.Click("VehicleCategoryButton"));
            Assert.Equal(new[] { "M113" }, Listings());
            Assert.True(UserInterface.Click("M113"));
            Player.RunSeconds(1.5f);

            Assert.Equal("M113", database.loadedVehicle.name);
            Assert.Equal(database.Positions.Vehicle.position, database.loadedVehicle.transform.position);
            Viewable viewable = database.loadedVehicle.GetComponent<Viewable>();
            // Compared to three decimal places, so the float sum 9.86 passes despite rounding.
            Assert.Equal(4.86f + 5f, viewable.MinimumDistance, 3);
            // The orbit camera tracks the transform the Viewable names as its target, which sits
            // 1.25 above the vehicle's origin.
            Assert.Same(viewable.ViewTarget, database.DatabaseCamera.Track);
            Assert.Equal(new Vector3(0f, 1.25f, 0f), viewable.ViewTarget.localPosition);
            Assert.Contains("Directory: Vehicle / APC / M113", UserInterface.Lines());
            Assert.Contains("ObjectName: m113", UserInterface.Lines());
            Assert.Equal("<b>Description</b>\nTracked armoured personnel carrier.", database.Description.text);
            // Each statistic is a label, a pos tag to the 9.5em column and a value that ends in a
            // newline, so the match checks the layout as well as the value.
            Assert.Contains("HP: <pos=9.5em>100\n", Statistics());
            Assert.Contains("Max Speed: <pos=9.5em>54 kph\n", Statistics());
            // The M113 statistics must contain no Targeting text at all.
            Assert.DoesNotContain("Targeting", Statistics());

            // The orbit camera sits on the unit and turns about it with the view actions, in degrees a second.
            var orbit = database.DatabaseCamera;
            // Within a hundredth of a unit, the camera rig is placed on the view target's world
            // position.
            Assert.True((orbit.transform.position - viewable.ViewTarget.position).magnitude < 0.01f);
            float azimuth = orbit.TargetAzimuth;
            // Axis 82 is held at 1 for one simulated second and then released. TargetAzimuth must
            // grow by one RotateSpeed, compared to whole units; for example, 30 becomes 30 plus
            // RotateSpeed.
            Devices.SetAxis(82, 1f);
            Player.RunSeconds(1f);
            Devices.SetAxis(82, 0f);
            Assert.Equal(azimuth + orbit.RotateSpeed, orbit.TargetAzimuth, 0);
            // The camera child sits TargetZoom back along local z, compared to one decimal place.
            Assert.Equal(-orbit.TargetZoom, orbit.Camera.localPosition.z, 1);
        }

        [Fact]
        public void AMunitionHangsOnItsCartWithAFlatShadowAndReplacesTheLastOne()
        {
            Assert.True(UserInterface.Click("MunitionCategoryButton"));
            Assert.Equal(new[] { "Mk 82", "AIM-9L Sidewinder" }, Listings());
            Assert.True(UserInterface.Click("AIM-9L Sidewinder"));
            // One frame must be enough for the munition to be spawned, attached to its cart and
            // tracked by the camera.
            Player.Frame();
            var missile = database.loadedMunition;
            Assert.Equal("AIM9", missile.name);
            // The missile hangs on the medium cart, so only that cart is active.
            Assert.True(database.CartMedium.activeSelf);
            Assert.False(database.CartLarge.activeSelf);
            Assert.Same(database.CartMediumAttach, missile.transform.parent);
            Assert.Same(missile.transform, database.DatabaseCamera.Track);
            // Expected 4.37, compared to three decimal places.
            Assert.Equal(2.87f + 1.5f, missile.GetComponent<Viewable>().MinimumDistance, 3);
            Assert.Contains("Guidance: <pos=9.5em>Infrared\n", Statistics());
            Assert.Contains("<size=20><b>Motor</b></size>\nThrust: <pos=9.5em>12 kN\n", Statistics());
            Assert.Contains("Proximity Trigger: <pos=9.5em>9 m\n", Statistics());

            // The shadow is a second Munition under the missile; Single fails unless exactly one
            // such copy exists.
            var shadow = missile.GetComponentsInChildren<Falcon.Stores.Munition>().Single(m => m != missile);
            Assert.Equal(new Vector3(1f, 0f, 1f), shadow.transform.localScale);
            // A y scale of zero flattens the shadow. It sits 0.01 above the munition position, so
            // a stand at y = 2 gives 2.01.
            Assert.Equal(database.Positions.Munition.position.y + 0.01f, shadow.transform.position.y, 3);
            Material shadowMaterial = Resources.Load<Material>("Materials/ShadowDepthOffset");
            MeshRenderer[] flattened = shadow.GetComponentsInChildren<MeshRenderer>();
            Assert.NotEmpty(flattened);
            // Every renderer in the shadow uses the ShadowDepthOffset material, and none of the
            // missile's other renderers does.
            Assert.All(flattened, r => Assert.Same(shadowMaterial, r.sharedMaterial));
            Assert.All(missile.GetComponentsInChildren<MeshRenderer>().Except(flattened), r => Assert.NotSame(shadowMaterial, r.sharedMaterial));

            Assert.True(UserInterface.Click("Mk 82"));
            Player.Frame();
            // After one frame, choosing another munition has destroyed the previous one.
            Assert.True(missile == null);
            Assert.Equal("Mk82", database.loadedMunition.name);
            Assert.Contains("Directory: Munition / Bomb / Mk 82", UserInterface.Lines());
            Assert.Contains("Fuze: <pos=9.5em>Impact\n", Statistics());
            Assert.DoesNotContain("Guidance", Statistics());

            // A unit of another category takes the munition and its cart away.
            var bomb = database.loadedMunition;
            Assert.True(UserInterface.Click("VehicleCategoryButton"));
            Assert.True(UserInterface.Click("M113"));
            Player.Frame();
            // Choosing a unit in another category destroys the bomb and hides both carts.
            Assert.True(bomb == null);
            Assert.False(database.CartMedium.activeSelf || database.CartLarge.activeSelf);
        }

        [Fact]
        public void EachCategoryShowsItsOwnFilterBarAndAFilterNarrowsTheList()
        {
            // The aircraft filter bar lists All first, then the aircraft classes.
            Assert.Equal(new[] { "All", "Fighter", "Attacker", "Bomber" }, Filters());
            Assert.True(UserInterface.Click("FilterFighter"));
            Assert.Equal(new[] { "F-5E Tiger II", "MiG-21bis" }, Listings());
            Assert.Equal("Fighter", database.ActiveFilter);

            Assert.True(UserInterface.Click("MunitionCategoryButton"));
            // Switching category resets the filter to All, and the new bar holds that category's
            // classes.
            Assert.Equal("All", database.ActiveFilter);
            Assert.Equal(new[] { "All", "Bomb", "Missile", "Rocket" }, Filters());
            Assert.True(UserInterface.Click("FilterMissile"));
            Assert.Equal(new[] { "AIM-9L Sidewinder" }, Listings());
            Assert.True(UserInterface.Click("FilterRocket"));
            // An empty result still shows one page, 01/01.
            Assert.Empty(Listings());
            Assert.Contains("PageCounter: 01/01", UserInterface.Lines());

            Assert.True(UserInterface.Click("SeaCategoryButton"));
            // The sea category has no units, so its bar offers All alone.
            Assert.Equal(new[] { "All" }, Filters());
            Assert.Empty(Listings());
        }

        // The unit list as shown, once the listings replaced this frame are gone.
        static string[] Listings()
        {
            Player.Frame();
            // The name is the text after the closing bracket and one space, with the selection
            // marker removed; a line ending in '] MiG-21bis (selected)' gives 'MiG-21bis'.
            return UserInterface.Lines().Where(l => l.StartsWith("[UnitListing")).Select(l => l.Substring(l.IndexOf(']') + 2).Replace(" (selected)", "")).ToArray();
        }

        /// <summary>
        /// Parses the filter lines the same way, but runs no frame first, so it reads the bar as it
        /// currently stands.
        /// </summary>
        static string[] Filters() =>
            UserInterface.Lines().Where(l => l.StartsWith("[Filter")).Select(l => l.Substring(l.IndexOf(']') + 2).Replace(" (selected)", "")).ToArray();

        /// <summary>
        /// GameObject.Find returns only active objects, so this throws if the statistics block is
        /// hidden or missing.
        /// </summary>
        static string Statistics() => GameObject.Find("statsTextBlock").GetComponent<TextMeshProUGUI>().text;
    }
}
