/*
 * Runs the top-level game flow. On start it loads settings and player profiles, loads the menu map
 * and runs the main menu. Each menu choice (arena, quick mission, settings, database) hands
 * control to a mode, and each mode ends by calling RunMainMenuUI again, so the menu comes back
 * through new fire-and-forget calls rather than a loop. LoadMap is the shared path for changing
 * maps: it unloads the current map scene, loads the new one additively behind a loading screen,
 * and records LoadedMapScene and LoadedMap, which LoadMainMenu and the database mode then read.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Cysharp.Threading.Tasks;

using Falcon.Factions;
using Falcon.Game2.UI;
using Falcon.Game2.Arena2;
using Falcon.Game2.InstantAction;
using Falcon.UI;
using Falcon.Audio;
using Falcon.Terrain;
using Falcon.World;
using Falcon.Game2.Settings;

using Falcon.Utilities;
using Falcon.Constants;
using Falcon.Database;

using Environment = Falcon.World.Environment;

namespace Falcon.Game2
{
    public class GameLogic: SingletonMonobehaviour<GameLogic>
    {
        [Header("References")]
        public Falcon.UI.LoadingScreen LoadingScreenPrefab;
        public MainMenu MainMenu;
        [Header("Arena")]
        public ArenaGame ArenaGame;
        [Header("Quick Missions")]
        public QuickMissionGame QuickMissionGame;
        public QuickMissionBuilder QuickMissionUI;
        public FlightResultsScreen ResultsDialog;
        [Header("Settings")]
        public SettingsMenu SettingsMenuPrefab;

        public GameState LastLoadedMode;

        Scene EssentialScene;
        private string LastSelectedQuickMissionMap = "";

        public Scene LoadedMapScene { get; private set; }
        public GameMap LoadedMap { get; private set; }

        public bool IsMapLoaded => LoadedMap != null;

        /// <summary>
        /// Settings are loaded, applied and saved before the profiles, because the profile to
        /// select comes from GameSettings.SelectedProfile. Neither the map load nor the menu UI is
        /// awaited, so the menu UI starts while LoadMainMenu is still loading the map.
        /// </summary>
        void Start()
        {
            GameSettings.LoadAllSettings();
            GameSettings.ApplyStartupSettings();
            GameSettings.SaveAllSettings();

            PlayerProfileLoader.LoadAllProfiles();
            PlayerProfileLoader.SelectPlayerProfile(GameSettings.SelectedProfile);
            PlayerProfileLoader.SaveAllProfiles();

            // LoadMainMenu makes this scene active again each time the menu returns.
            EssentialScene = SceneManager.GetSceneByName(GameScenes.G2GameEssentials);
            LoadMainMenu(skipMapLoad: false).Forget();
            RunMainMenuUI().Forget();
        }

        /// <summary>
        /// With skipMapLoad true the map that is already loaded is reused, which is how
        /// StartDatabase returns to the menu. LoadedMap is still read below, so a map must already
        /// be loaded in that case.
        /// </summary>
        private async UniTask LoadMainMenu(bool skipMapLoad)
        {
            LoadingScreen loadingScreen = null;

            if (!skipMapLoad) {
                loadingScreen = await LoadMap(MapNames.ActionIsland);
            }

            Environment.Instance.SetTimeOfDayPreset(TimeOfDay.Morning);
            Environment.Instance.Timescale = 0;
            // Makes the essentials scene active again after map or database scenes have been
            // loaded and made active.
            SceneManager.SetActiveScene(EssentialScene);

            MainMenu.InitializeCamerasOnAirfield(LoadedMap.DefaultAirfield);

            LastLoadedMode = GameState.MainMenu;
            RichPresence.SetGameState(LastLoadedMode);

            MainMenu.EnableCameras(true);

            // When skipMapLoad is true no loading screen was created, hence the null check.
            if (loadingScreen != null) {
                loadingScreen.Close(destroyOnClose: true).Forget();
            }

        }

        /// <summary>
        /// Every branch that leaves the menu must start RunMainMenuUI again when it finishes. The
        /// QuickBattle branch relies on RunQuickMissionBuilderDialog doing this on cancel, and
        /// ExitGame quits without restarting the menu.
        /// </summary>
        private async UniTask RunMainMenuUI()
        {
            MainMenu.ShowMainMenu(true);

            MainMenu.Result result = await MainMenu.RunMainMenu();

            switch (result) {
                case MainMenu.Result.Arena:
                    MainMenu.ShowMainMenuUI(false);
                    ArenaMissionParams missionSetup = await RunArenaDialog();
                    if (missionSetup.IsMissionRequested) {
                        StartArenaMission(missionSetup).Forget();
                    } else {
                        RunMainMenuUI().Forget();
                    }
                    break;
                case MainMenu.Result.QuickBattle:
                    MainMenu.ShowMainMenuUI(false);
                    QuickMissionParams quickMissionParams = await RunQuickMissionBuilderDialog();
                    if (quickMissionParams.IsMissionRequested) {
                        StartQuickMission(quickMissionParams).Forget();
                    }
                    break;
                case MainMenu.Result.Settings:
                    MainMenu.ShowMainMenuUI(false);
                    await RunSettingsMenu();
                    break;
                case MainMenu.Result.Database:
                    // Database hides the whole menu with ShowMainMenu, while the other branches
                    // hide only its UI with ShowMainMenuUI.
                    MainMenu.ShowMainMenu(false);
                    StartDatabase().Forget();
                    break;
                case MainMenu.Result.ExitGame:
                    QuitGameFinal();
                    break;
            }
        }

        /// <summary>
        /// Loads the arena missions, waits 0.1 s (the wait is cancelled if this object is
        /// destroyed), then returns a request for the mission stored under the key Island.
        /// </summary>
        private async UniTask<ArenaMissionParams> RunArenaDialog()
        {
            Debug.Log("Running Arena menu dialog");

            ArenaMissionLoader.LoadAllMissionsSafe();
            await UniTask.Delay(TimeSpan.FromSeconds(0.1), cancellationToken: this.GetCancellationTokenOnDestroy());

            Debug.Log("Finished Arena menu dialog");

            return new ArenaMissionParams() {
                IsMissionRequested = true,
                Mission = ArenaMissionLoader.Missions["Island"]
            };
        }

        /// <summary>
        /// The order is map load, arena run, then a full reload of the menu map (skipMapLoad
        /// false), so LoadMap unloads the arena map before the menu comes back.
        /// </summary>
        private async UniTask StartArenaMission(ArenaMissionParams missionParams)
        {
            LoadingScreen loadingScreen = await LoadMap(missionParams.MapName);

            MainMenu.EnableCameras(false);

            await ArenaGame.RunArenaGame(missionParams, loadingScreen);

            await LoadMainMenu(skipMapLoad: false);
            RunMainMenuUI().Forget();
        }

        /// <summary>
        /// Results are shown only after the menu map has reloaded, so the dialog appears over the
        /// menu scene. A mission type outside the three cases shows no results.
        /// </summary>
        private async UniTask StartQuickMission(QuickMissionParams missionParams)
        {
            LoadingScreen loadingScreen = await LoadMap(missionParams.Options.MapName);

            MainMenu.EnableCameras(false);

            InstantActionResults results = await QuickMissionGame.RunQuickMission(missionParams, loadingScreen);

            await LoadMainMenu(skipMapLoad: false);

            switch (missionParams.Options.Mission) {
                case QuickMissionType.FreeFlight: await ResultsDialog.ShowFreeflightResults(results); break;
                case QuickMissionType.Dogfight: await ResultsDialog.ShowDogfightResults(results); break;
                case QuickMissionType.Strike: await ResultsDialog.ShowStrikeResults(results); break;
            }

            RunMainMenuUI().Forget();
        }

        /// <summary>
        /// Loads the menu map, adds the database scene on top of it and makes it active, and mutes
        /// external audio while the database runs. The same loading screen is passed into the
        /// database mode and opened again afterward for the unload.
        /// </summary>
        private async UniTask StartDatabase()
        {
            LoadingScreen loadingScreen = await LoadMap(MapNames.ActionIsland);

            await SceneManager.LoadSceneAsync(GameScenes.DatabaseMode, LoadSceneMode.Additive).ToUniTask();

            Scene databaseScene = SceneManager.GetSceneByName(GameScenes.DatabaseMode);
            SceneManager.SetActiveScene(databaseScene);

            LastLoadedMode = GameState.Database;
            RichPresence.SetGameState(LastLoadedMode);
            AudioLevels.External.Volume = 0;

            DatabaseMode db = FindObjectOfType<DatabaseMode>();
            await db.RunDatabaseMode(LoadedMap.DatabasePositions, loadingScreen);

            // Once database mode is finished, unload the database mode scene and go back to the main menu
            await loadingScreen.Open("Unloading Entries");
            // simulatedLoad grows by frame time, so the unload bar takes at least one second even
            // when the unload finishes sooner. The bar shows whichever is smaller, the real
            // progress or the simulated progress.
            float simulatedLoad = 0f;
            AsyncOperation unloadDatabaseOp = SceneManager.UnloadSceneAsync(databaseScene);

            while (simulatedLoad < 1f || !unloadDatabaseOp.isDone) {
                simulatedLoad += Time.deltaTime;
                loadingScreen.SetProgress(Mathf.Min(unloadDatabaseOp.progress, simulatedLoad), "Unloading Entries");
                await UniTask.WaitForEndOfFrame(this.GetCancellationTokenOnDestroy());
            }

            AudioLevels.External.Volume = 1;
            loadingScreen.SetProgress(1f, "Unloading Entries");
            loadingScreen.Close(destroyOnClose: true).Forget();

            // The map loaded at the start of this method stays loaded, so the menu comes back
            // without reloading it.
            LoadMainMenu(skipMapLoad: true).Forget();
            RunMainMenuUI().Forget();
        }

        private async UniTask RunSettingsMenu()
        {
            SettingsMenu menu = Instantiate(SettingsMenuPrefab);
            await menu.RunSettingsMenu();
            // Once the settings menu completes, the main menu is entered again.
            RunMainMenuUI().Forget();
        }

        /// <summary>
        /// On cancel the main menu is restarted here, but the result is still returned and its map
        /// name recorded.
        /// </summary>
        private async UniTask<QuickMissionParams> RunQuickMissionBuilderDialog()
        {
            if (LastSelectedQuickMissionMap.Length == 0) {
                QuickMissionUI.DefaultMap = MapLoader.DefaultMap;
            }

            QuickMissionParams result = await QuickMissionUI.RunQuickMissionBuilder();
            if (result.IsMissionCancelled) {
                RunMainMenuUI().Forget();
            }
            // Once this is non-empty, later calls stop resetting DefaultMap to
            // MapLoader.DefaultMap.
            LastSelectedQuickMissionMap = result.Options.MapName;
            return result;
        }

        private void QuitGameFinal()
        {
            Debug.Log("Quitting game!");
            Application.Quit();
        }

        /// <summary>
        /// Map metadata is loaded if needed and looked up first, so an unknown mapName throws
        /// before any scene work starts. The progress bar is split in halves: unloading fills 0 to
        /// 0.5 and loading fills 0.5 to 1.
        /// </summary>
        private async UniTask<LoadingScreen> LoadMap(string mapName)
        {
            MapLoader.LoadAllMapsSafe();
            MapData mapToLoad = MapLoader.Maps[mapName];

            LoadingScreen loadingScreen = Instantiate(LoadingScreenPrefab);
            float simulatedProgress = 0f;

            if (LoadedMap != null) {
                await loadingScreen.Open("UNLOADING MAP");

                // Scatters, clouds and craters are cleared before the old scene unloads; clouds
                // are set up again before the new load.
                ScatterArea.ClearAllScatters();
                Environment.Instance.Clouds.ClearClouds();
                WorldCraters.Instance.ClearCraters();

                AsyncOperation unloadOp = SceneManager.UnloadSceneAsync(LoadedMapScene);

                // Simulated progress rises at 1 per second, so each phase lasts at least half a
                // second. For example, if the unload finishes after 0.2 s, the real value is
                // already 0.5, and the bar keeps climbing with simulatedProgress until that
                // reaches 0.5.
                while (!unloadOp.isDone || simulatedProgress < 0.5f) {
                    simulatedProgress += 1f * Time.deltaTime;
                    loadingScreen.SetProgress(Mathf.Min(simulatedProgress, Mathf.Lerp(0f, 0.5f, unloadOp.progress)), "UNLOADING MAP");
                    await UniTask.WaitForEndOfFrame(this.GetCancellationTokenOnDestroy());
                }

                LoadedMap = null;
            }

            loadingScreen.SetProgress(0.5f, "LOADING MAP");
            simulatedProgress = 0.5f;
            Environment.Instance.Clouds.InitializeClouds();
            AsyncOperation loadOp = SceneManager.LoadSceneAsync(mapName, LoadSceneMode.Additive);

            // Loading uses the same scheme: a real progress of 0.4 maps to 0.5 + 0.4 × 0.5 = 0.7,
            // and the bar shows the smaller of that and the simulated value.
            while (!loadOp.isDone || simulatedProgress < 1f) {
                simulatedProgress += 1f * Time.deltaTime;
                loadingScreen.SetProgress(Mathf.Min(simulatedProgress, Mathf.Lerp(0.5f, 1f, loadOp.progress)), "LOADING MAP");
                await UniTask.WaitForEndOfFrame(this.GetCancellationTokenOnDestroy());
            }

            loadingScreen.SetProgress(1f, "LOADING MAP");

            // Need to get a reference to the scene and map after loading the map so we can search within it for GameObjects

            LoadedMapScene = SceneManager.GetSceneByName(mapName);
            // FindObjectOfType searches every loaded scene, not only LoadedMapScene, so this
            // depends on the new map scene holding the only GameMap. InitializeMap then copies in
            // the name, the size and the default airfield from the map's data.
            LoadedMap = FindObjectOfType<GameMap>();
            LoadedMap.InitializeMap(mapToLoad);

            return loadingScreen;

        }
    }

}
