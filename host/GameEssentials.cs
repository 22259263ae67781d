// The first scene of the build, "GameEssentials": the game's flow (GameLogic), the main menu, the dialogs and
// mode objects the flow refers to, the environment and the platform services. Never unloaded.
using Falcon;
using Falcon.Game2;
using Falcon.Game2.Arena2;
using Falcon.Game2.Arena2.UI;
using Falcon.Game2.InstantAction;
using Falcon.Game2.UI;
using Falcon.ShapesUI;
using Falcon.UI;
using Falcon.World;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Environment = Falcon.World.Environment;
using static Host.Scenery;

namespace Host
{
    internal static class GameEssentials
    {
        public static void Build()
        {
            BuildEnvironment();

            WorldCraters craters = Add<WorldCraters>("WorldCraters", null);
            // Five crater prefabs are set on the members smallPrefab through aircraftPrefab. Each
            // lambda captures its own loop variable, so the prefabs are named Cratersmall,
            // Cratermedium and so on.
            foreach (string size in new[] { "small", "medium", "large", "huge", "aircraft" })
                Set(craters, size + "Prefab", Prefab(() => new GameObject("Crater" + size).transform));

            GameLogic logic = Add<GameLogic>("GameLogic", null);
            logic.LoadingScreenPrefab = Prefabs.LoadingScreen;
            logic.SettingsMenuPrefab = Prefabs.SettingsMenu;
            logic.MainMenu = BuildMainMenu();
            logic.ResultsDialog = BuildResultsScreen();
            // The arena is built after the results screen because it is handed that same screen.
            logic.ArenaGame = BuildArena(logic.ResultsDialog);
            logic.QuickMissionGame = Add<QuickMissionGame>("QuickMissionGame", null);
            logic.QuickMissionUI = BuildQuickMissionBuilder();

            BuildStartupDialogs();

            Add<SteamStuff>("SteamStuff", null);
            Add<DiscordStuff>("DiscordStuff", null);
            Add<LockFramerate>("LockFramerate", null);
            Canvas info = Canvas("MenuInfo");
            Furnish(Add<VersionNumberDisplay>("VersionNumberDisplay", info.transform));
            Furnish(Add<SteamStatusDisplay>("SteamStatusDisplay", info.transform));
            Furnish(Add<DevelopmentMainMenu>("DevelopmentMainMenu", info.transform));
            Furnish(Add<SplashScreen>("SplashScreen", Canvas("Splash").transform));

            GameObject events = Object("EventSystem", null, typeof(EventSystem), typeof(ShapesUIStandaloneInputModule));
        }

        static void BuildEnvironment()
        {
            Environment environment = Add<Environment>("Environment", null);
            Light sun = Add<Light>("Sun", environment.transform);
            sun.type = LightType.Directional;
            Set(environment, "sun", sun);
            CloudMeshes clouds = Add<CloudMeshes>("Clouds", environment.transform);
            ListOf<GameObject>(clouds, "CloudPrefabs").Add(Prefab(() => new GameObject("Cloud")));
            Set(environment, "clouds", clouds);
        }

        static MainMenu BuildMainMenu()
        {
            MainMenu menu = Add<MainMenu>("MainMenu", null);
            Canvas ui = Canvas("MainMenuUI", menu.transform);
            Set(menu, "MainMenuUI", ui);
            Set(menu, "ModalDialog", ConfirmDialog("ModalConfirmDialog", null));
            Transform cameras = Object("MenuCameras", null).transform;
            Set(menu, "InteriorCam", Add<Camera>("InteriorCam", cameras));
            Camera exterior = Add<Camera>("ExteriorCam", cameras);
            // Tagged "MainCamera", so Camera.main can find this camera. The interior camera has no
            // tag.
            exterior.tag = "MainCamera";
            Set(menu, "ExteriorCam", exterior);
            return Furnish(menu, ui.transform);
        }

        public static ModalConfirmDialog ConfirmDialog(string name, Transform parent)
        {
            // Each confirm dialog sits under a canvas of its own, named after it with "Canvas"
            // appended.
            ModalConfirmDialog dialog = Hidden(Add<ModalConfirmDialog>(name, Canvas(name + "Canvas", parent).transform));
            return Furnish(dialog);
        }

        static FlightResultsScreen BuildResultsScreen()
        {
            FlightResultsScreen results = Add<FlightResultsScreen>("FlightResultsScreen", Canvas("ResultsCanvas").transform);
            GameObject parent = Hidden(Object("UIParent", results.transform).transform).gameObject;
            Set(results, "UIParent", parent);
            return Furnish(results, parent.transform);
        }

        static ArenaGame BuildArena(FlightResultsScreen results)
        {
            ArenaGame arena = Add<ArenaGame>("ArenaGame", null);
            Set(arena, "ResultsScreen", results);
            Set(arena, "DontShowAgainDialogPrefab", Prefabs.DontShowAgainDialog);
            ArenaMenuUI menu = Add<ArenaMenuUI>("ArenaMenuUI", arena.transform);
            Canvas canvas = Canvas("ArenaCanvas", menu.transform);
            // The arena canvas starts inactive.
            canvas.gameObject.SetActive(false);
            Set(menu, "Canvas", canvas);
            GameObject finish = Hidden(Object("FinishDialog", canvas.transform).transform).gameObject;
            Set(menu, "FinishDialog", finish);
            Furnish(menu, canvas.transform);
            // These members are read from the menu after Furnish and then moved under the finish
            // dialog. Passing false keeps their local layout rather than their world position. A
            // member that is null or not a Component throws here.
            foreach (string field in new[] { "FinishHeader", "FinishText", "FinishMainMenuButton", "FinishContinueFlyingButton" })
                ((Component)Get(menu, field)).transform.SetParent(finish.transform, false);
            Hidden((TextMeshProUGUI)Get(menu, "MissionCompleteText")).text = "MISSION COMPLETE";
            Hidden((TextMeshProUGUI)Get(menu, "MissionFailText")).text = "MISSION FAILED";
            Set(arena, "MenuUI", menu);
            return arena;
        }

        static QuickMissionBuilder BuildQuickMissionBuilder()
        {
            Canvas canvas = Canvas("QuickMissionBuilder");
            // The builder lives on the canvas object itself rather than on a child.
            QuickMissionBuilder builder = canvas.gameObject.AddComponent<QuickMissionBuilder>();
            GameObject root = Hidden(Object("UIRoot", canvas.transform).transform).gameObject;
            Set(builder, "UIRoot", root);

            // The select dialog is shared by free flight, dogfight and strike, and the wing dialog
            // by dogfight and strike.
            MultiSelectDialog select = Hidden(Add<MultiSelectDialog>("MultiSelectDialog", canvas.transform));
            Set(select, "SelectButtonPrefab", Prefabs.ListButton("SelectButton"));
            Furnish(select);
            WingSelectDialog wings = Hidden(Add<WingSelectDialog>("WingSelectDialog", canvas.transform));
            Set(wings, "AircraftButtonPrefab", Prefabs.ListButton("AircraftButton"));
            Set(wings, "AircraftPerPage", 8);
            Furnish(wings);
            MapSelectorDialog maps = Hidden(Add<MapSelectorDialog>("MapSelectorDialog", canvas.transform));
            Set(maps, "MapButtonPrefab", Prefabs.ListButton("MapButton"));
            Furnish(maps);
            Set(builder, "MapSelector", maps);
            Set(builder, "FlexibleSelector", select);

            FreeFlightUI freeFlight = Add<FreeFlightUI>("FreeFlightOptions", root.transform);
            Set(freeFlight, "SelectDialog", select);
            Set(builder, "FreeFlightOptionsUI", Furnish(freeFlight));
            DogfightUI dogfight = Add<DogfightUI>("DogfightOptions", root.transform);
            Set(dogfight, "SelectDialog", select);
            Set(dogfight, "WingSelectDialog", wings);
            Set(builder, "DogfightOptionsUI", Furnish(dogfight));
            StrikeUI strike = Add<StrikeUI>("StrikeOptions", root.transform);
            Set(strike, "SelectDialog", select);
            Set(strike, "WingSelectDialog", wings);
            // This adds three formation buttons per side, named FriendlyFormation1Button to
            // FriendlyFormation3Button; Button labels them "FriendlyFormation1" and so on.
            for (int i = 1; i <= 3; i++)
            {
                ListOf<Button>(strike, "FriendlyFormationButtons").Add(Button("FriendlyFormation" + i + "Button", strike.transform));
                ListOf<Button>(strike, "EnemyFormationButtons").Add(Button("EnemyFormation" + i + "Button", strike.transform));
            }
            Set(builder, "StrikeOptionsUI", Furnish(strike));
            return Furnish(builder, root.transform);
        }

        static void BuildStartupDialogs()
        {
            StartupDialogManager manager = Add<StartupDialogManager>("StartupDialogManager", null);

            // The dialog hides its canvas while the changelog viewer (a canvas of its own beside it) is open.
            DialogNewVersion newVersion = Hidden(Add<DialogNewVersion>("DialogNewVersion", null));
            Canvas newVersionCanvas = Canvas("NewVersionCanvas", newVersion.transform);
            Set(newVersion, "Canvas", newVersionCanvas);
            // The changelog viewer is a canvas under the dialog's object, so it is not inside the
            // dialog's own canvas.
            DialogChangelog changelog = Hidden(Canvas("ChangelogViewer", newVersion.transform).gameObject.AddComponent<DialogChangelog>());
            Furnish(changelog);
            Button back = Button("BackButton", changelog.transform);
            // The back button only closes the viewer; the dialog itself stays open.
            back.onClick.AddListener(() => changelog.gameObject.SetActive(false));
            Set(newVersion, "ChangelogViewer", changelog.gameObject);
            Set(manager, "Changelog", Furnish(newVersion, newVersionCanvas.transform));

            DialogEarlyAccess earlyAccess = Hidden(Add<DialogEarlyAccess>("DialogEarlyAccess", Canvas("EarlyAccessCanvas").transform));
            Label(earlyAccess.transform, "Early Access");
            Button join = Button("JoinCommunityButton", earlyAccess.transform);
            join.onClick.AddListener(earlyAccess.OpenDiscordLink);
            Button close = Button("CloseButton", earlyAccess.transform);
            // This deactivates only the dialog's object; EarlyAccessCanvas itself stays active.
            close.onClick.AddListener(() => earlyAccess.gameObject.SetActive(false));
            Set(manager, "EarlyAccess", earlyAccess);

            Set(manager, "FirstTimeControlSetup", Furnish(Hidden(Add<DialogFirstTimeControlSetup>("DialogFirstTimeControlSetup", Canvas("ControlSetupCanvas").transform))));
            Set(manager, "HeadTrackingSetup", Furnish(Hidden(Add<DialogHeadTrackingFirstTime>("DialogHeadTrackingFirstTime", Canvas("HeadTrackingCanvas").transform))));
        }

        public static Button Button(string name, Transform parent)
        {
            Button button = Add<Button>(name, parent);
            // Every "Button" in the name is removed: "BackButton" gives "Back", and
            // "JoinCommunityButton" gives "JoinCommunity".
            Label(button.transform, name.Replace("Button", ""));
            return button;
        }
    }
}
