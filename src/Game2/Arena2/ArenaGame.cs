/*
 * Runs the arena game mode. RunArenaGame loads the flight scene additively, sets up tickets,
 * pilots, home base and the mission's strategic targets, then polls once a second for victory,
 * defeat or exit before tearing everything down. While the arena runs, Update drives three timers:
 * capture, recover and ticket bleed. RunArenaSortie is started from the menu's take-off button. It
 * records base ownership, awaits the flight, compares ownership afterwards, and fills an
 * ArenaFlightResults from per-sortie ticket counters. Tickets fall through destruction events and
 * bleed, and CheckVictoryConditions marks the mission complete once either side reaches zero.
 */
using Cysharp.Threading.Tasks;
using Falcon.Damage;
using Falcon.Factions;
using Falcon.Game2.UI;
using Falcon.UI;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Falcon.Game2.Arena2
{
    /// <summary>
    /// IsObjectiveComplete reads PlayerCoalition through Instance, so objectives can only be judged
    /// while this singleton exists.
    /// </summary>
    public class ArenaGame : SingletonMonobehaviour<ArenaGame>
    {
        /// <summary>
        /// Instantiated after a sortie to show the low-pilot warning, which has a "don't show
        /// again" option.
        /// </summary>
        [Header("Prefabs")]
        [SerializeField] private DialogDontShowThisAgain DontShowAgainDialogPrefab;


        /// <summary>
        /// Awaited at the end of every sortie. The cursor is unlocked while it is open.
        /// </summary>
        [Header("References")]
        public FlightResultsScreen ResultsScreen;

        /// <summary>
        /// Hidden during flight and after exit. RunArenaGame attaches its take-off and exit
        /// handlers and sets both to null when the arena ends.
        /// </summary>
        public Arena2.UI.ArenaMenuUI MenuUI;
        
        /// <summary>
        /// Arena params passed to us.
        /// </summary>
        public ArenaMissionParams ArenaParams = new();

        /// <summary>
        /// Is the Arena_2 mode currently running a session?
        /// </summary>
        public bool IsArenaRunning { get; private set; }

        /// <summary>
        /// Is the Arena_2 mode closing?
        /// </summary>
        public bool IsArenaClosing { get; private set; }

        /// <summary>
        /// Is an Arena sortie running?
        /// </summary>
        public bool IsArenaSortieRunning { get; private set; }

        /// <summary>
        /// Is the arena mission complete?
        /// </summary>
        public bool IsArenaMissionComplete { get; private set; }

        /// <summary>
        /// Looked up by the mission's HomeBase name in RunArenaGame. Sorties launch using that name
        /// string, not this object.
        /// </summary>
        public StrategicTarget2 HomeBase { get; private set; }

        /// <summary>
        /// Resolved from the mission's player faction. Capture and Disable objectives compare
        /// target ownership against it.
        /// </summary>
        public Coalition PlayerCoalition { get; private set; }

        /// <summary>
        /// Reads and writes straight through to ArenaParams.Mission, so assigning new ArenaParams
        /// also changes the loadout. After each sortie it is overwritten with FlightGame's
        /// LastLoadout.
        /// </summary>
        public string SelectedLoadout
        {
            get { return ArenaParams.Mission.PlayerLoadout; }
            set { ArenaParams.Mission.PlayerLoadout = value; }
        }

        /// <summary>
        /// Overwritten from mission data at start. At zero the poll loop ends the mission in defeat
        /// and disables sorties; at 3 or fewer the low-pilot warning can appear.
        /// </summary>
        public int PilotsAvailable = 5;



        /// <summary>
        /// Overwritten from the mission at start. It never goes below zero, and reaching zero ends
        /// the mission as a victory.
        /// </summary>
        public int RedTickets = 100;

        /// <summary>
        /// Same rules as RedTickets, but reaching zero ends the mission as a loss.
        /// </summary>
        public int BlueTickets = 100;

        /// <summary>
        /// Raised from the poll loop the first time the primary objectives are all complete.
        /// </summary>
        public event Action OnPrimaryObjectivesComplete;

        /// <summary>
        /// Intervals in seconds, because Update counts the matching cooldowns down by
        /// Time.deltaTime.
        /// </summary>
        public float BleedTick = 1.0f;

        public float CaptureTick = 1.0f;

        public float RecoverTick = 5.0f;


        /// <summary>
        /// Created fresh for each sortie with the ticket totals at take-off.
        /// </summary>
        private ArenaFlightResults ArenaFlightResults;

        /// <summary>
        /// Countdown timers for the three ticks. Each one is reset to its full interval after
        /// firing.
        /// </summary>
        private float captureCooldown;
        private float recoverCooldown;
        private float bleedCooldown;

        /// <summary>
        /// Tickets lost to bleed during the current sortie. They are zeroed at take-off and passed
        /// to EndMission.
        /// </summary>
        private int blueSortieTicketBleed;
        private int redSortieTicketBleed;

        /// <summary>
        /// Tickets lost to destruction during the current sortie. Unlike bleed, these count the
        /// full ticket value even when the total is clamped at zero.
        /// </summary>
        private int blueSortieTicketLosses;
        private int redSortieTicketLosses;

        /// <summary>
        /// Reset at the start of every sortie, so the warning can reappear after each one as long
        /// as the setting stays enabled.
        /// </summary>
        private bool hasLowPilotsWarningBeenShown;

        private void Update()
        {
            // While stopped, closing or complete, the cooldowns are frozen, so paused time is not
            // counted toward the next tick.
            if (!IsArenaRunning || IsArenaClosing) return;
            if (IsArenaMissionComplete) return;

            // Each timer fires at most once per frame, and any overshoot is dropped. For example,
            // a 0.01 s remainder with a 0.05 s frame reaches -0.04, the tick runs, and the
            // cooldown restarts at the full 1.0.
            captureCooldown -= Time.deltaTime;
            if (captureCooldown <= 0)
            {
                RunCaptureTick();
                captureCooldown = CaptureTick;
            }

            recoverCooldown -= Time.deltaTime;
            if (recoverCooldown <= 0)
            {
                RunRecoverTick();
                recoverCooldown = RecoverTick;
            }

            bleedCooldown -= Time.deltaTime;
            if (bleedCooldown <= 0)
            {
                RunTicketBleedTick();
                bleedCooldown = BleedTick;
            }
        }

        /// <summary>
        /// Runs an Arena sortie from the provided air base.
        /// </summary>
        public async UniTaskVoid RunArenaSortie(string launchFrom)
        {
            hasLowPilotsWarningBeenShown = false;
            MenuUI.Show(false);

            // Cache the bases owned before the flight.
            var blueBases = new List<string>();
            var redBases = new List<string>();
            // Stores object names, not references, and ignores targets owned by anyone other than
            // Blue or Red.
            foreach (var strategicTarget in StrategicTarget2.AllLoadedTarget)
            {
                if (strategicTarget.Coalition == Coalition.Blue)
                {
                    blueBases.Add(strategicTarget.name);
                }
                else if (strategicTarget.Coalition == Coalition.Red)
                {
                    redBases.Add(strategicTarget.name);
                }
            }

            // Create the spawn params.
            var spawnParams = new PlayerSpawnParams()
            {
                PlayerAircraftName = ArenaParams.Mission.PlayerAircraft[0],
                Faction = ArenaParams.Mission.PlayerFaction,
                Airfield = launchFrom,
                StartLocation = InstantAction.StartLocation.Runway,
                LoadoutName = SelectedLoadout,
                CustomLoadout = Stores.Loadout.GetCleanLoadout(),
            };

            // Zeroed before take-off so the results show only what the destruction handler and
            // bleed ticks add during this flight.
            ResetSortieCounters();

            TinyCursor.LockState = CursorLockMode.Locked;
            IsArenaSortieRunning = true;

            // Records the ticket totals before the flight so the results can show the change.
            this.ArenaFlightResults = new(BlueTickets, RedTickets);

            // Completes only when the flight ends. Update keeps running capture, recover and bleed
            // ticks the whole time, because IsArenaRunning stays true.
            FlightResults flightResult = await FlightGame.Instance.RunArenaFlight(spawnParams, launchFrom);

            this.ArenaFlightResults.Flight = flightResult;

            IsArenaSortieRunning = false;
            SelectedLoadout = FlightGame.Instance.LastLoadout;

            var capturedSortieBlueTargets = new List<string>();
            var capturedSortieRedTargets = new List<string>();

            // Any Blue base no longer Blue, including one lost to a third coalition, is listed as
            // captured by Red. Red bases are listed as captured only if they are now Blue.
            foreach (string baseName in blueBases)
            {
                // The lookup uses the object name stored above, so each target's name must be its
                // key in AllLoadedTargetsByMapName.
                var target = StrategicTarget2.AllLoadedTargetsByMapName[baseName];
                if (target.Coalition != Coalition.Blue)
                {
                    capturedSortieRedTargets.Add(target.DisplayName);
                }
            }

            foreach (string baseName in redBases)
            {
                var target = StrategicTarget2.AllLoadedTargetsByMapName[baseName];
                if (target.Coalition == Coalition.Blue)
                {
                    capturedSortieBlueTargets.Add(target.DisplayName);
                }
            }

            // Receives the sortie counters and the current totals, then the owned-target counts
            // are filled in afterwards.
            this.ArenaFlightResults.EndMission(PilotsAvailable, blueSortieTicketBleed, redSortieTicketBleed, blueSortieTicketLosses, redSortieTicketLosses, BlueTickets, RedTickets, capturedSortieBlueTargets, capturedSortieRedTargets);

            (this.ArenaFlightResults.BlueTargets, this.ArenaFlightResults.RedTargets) = this.GetCountsOfStrategicTargetsOwnedByCoalitions();

            // Show the cumulative results on the results screen.
            await ShowFlightResults(ArenaFlightResults);

            // The menu comes back only after the results screen is dismissed.
            MenuUI.Show(true);

            // Shown when 3 or fewer pilots remain, the one-time setting allows it, and it has not
            // already appeared this sortie.
            if (PilotsAvailable <= 3 && GameSettings.OneTime.showLowPilotWarning && !hasLowPilotsWarningBeenShown)
            {
                hasLowPilotsWarningBeenShown = true;
                // A true choice turns the warning off for good and saves the one-time settings.
                var choice = await Instantiate(DontShowAgainDialogPrefab).RunDontShotDialog("Pilots", "There is a limited number of pilots available in your squadron.\n\nIf all pilots are killed, no more sorties can be flown and the mission ends in defeat.");

                if (choice == true)
                {
                    GameSettings.OneTime.showLowPilotWarning = false;
                    GameSettings.SaveOneTimeSettings();
                }
            }
        } 

        /// <summary>
        /// Called when Open Arena is clicked in the Main Menu.
        /// </summary>
        public async UniTask RunArenaGame(ArenaMissionParams missionParams, LoadingScreen loadingScreen)
        {
            Debug.Log($"Starting Arena mode with mission \"{missionParams.MissionName}\" on \"{missionParams.MapName}\".");

            // Replacing ArenaParams also redirects SelectedLoadout to the new mission.
            this.ArenaParams = missionParams;

            // TimePasses selects a timescale of 48 for the environment; otherwise 0 is used.
            var (scene, flightGame) = await StartArena(missionParams.Mission.StartTimeHours, missionParams.Mission.TimePasses ? 48.0f : 0.0f, loadingScreen);

            loadingScreen.SetProgress(1.0f, "INIT > ARENA");

            StrategicTarget2.StartArenaLogic();

            this.IsArenaRunning = true;
            this.IsArenaClosing = false;
            this.IsArenaSortieRunning = false;
            this.IsArenaMissionComplete = false;
            this.MenuUI.ShowMissionCompleteText(false);

            this.ResetArenaCooldowns();

            this.BlueTickets = ArenaParams.Mission.TicketsBlue;
            this.RedTickets = ArenaParams.Mission.TicketsRed;
            this.HomeBase = StrategicTarget2.AllLoadedTargetsByMapName[ArenaParams.Mission.HomeBase];

            this.PlayerCoalition = FactionLoader.GetCoalitionByName(missionParams.Mission.PlayerFaction);

            this.PilotsAvailable = ArenaParams.Mission.PilotsAvailable;

            // Every target is disabled first, then only the mission's listed targets are
            // initialized, activated and made targetable.
            StrategicTarget2.DisableAllTargets();

            foreach (var strategicTargetSetup in ArenaParams.Mission.StrategicTargets)
            {
                var target = StrategicTarget2.AllLoadedTargetsByMapName[strategicTargetSetup.MapName];
                target.InitializeForArena(strategicTargetSetup);
                target.IsTargetArenaActive = true;
                target.SetCriticalBuildingsTargetable(true);
            }

            // Destruction of any Damageable now costs tickets. The handler is removed after the
            // poll loop ends.
            Damageable.OnAnythingDestroyed += OnSomethingDestroyed;

            flightGame.Cameras.SwitchToFreeCamera(default);

            // A fixed free-camera pose is used only for the mission named Island.
            if (missionParams.Mission.Name == "Island")
            {
                flightGame.Cameras.SetFreeCameraPosition(new Vector3(-11085, 5570, -18663), Quaternion.Euler(36, -90, 0));
            }

            TinyCursor.LockState = CursorLockMode.Confined;

            MenuUI.Show(true);
            // These anonymous handlers cannot be removed with -=, so both delegates are set to
            // null after the loop.
            MenuUI.OnExitArenaPressed += () => { IsArenaClosing = true; };
            // The sortie is fire-and-forget, so its exceptions and completion are not observed
            // here.
            MenuUI.OnTakeOffPressed += () => { RunArenaSortie(ArenaParams.Mission.HomeBase).Forget(); };

            // Hide the loading screen.
            loadingScreen.Close(true).Forget();

            // Checks once per second. The delay is tied to this object's destroy token.
            while (true)
            {
                // Objectives are checked before pilots. If both conditions happen in the same
                // poll, the flag set here blocks the defeat branch. An empty objective list counts
                // as complete on the first poll.
                if (IsObjectiveListComplete(ArenaParams.Mission.PrimaryObjectives) && !IsArenaMissionComplete)
                {
                    Debug.LogWarning($"ARENA PRIMARY OBJECTIVES COMPLETE");
                    IsArenaMissionComplete = true;
                    OnPrimaryObjectivesComplete?.Invoke();
                    FlightMessages2.AddMessage($"Primary Objectives Complete.", FlightMessageType.Mission);
                    MenuUI.ShowMissionCompleteText(true);
                    MenuUI.ShowArenaCompleteDialog("Victory", "All primary objectives complete.", "Close");
                }

                if (PilotsAvailable <= 0 && !IsArenaMissionComplete)
                {
                    IsArenaMissionComplete = true;
                    FlightMessages2.AddMessage("All squadron pilots lost.", FlightMessageType.Mission);
                    MenuUI.ShowMissionFailedText(true);
                    MenuUI.ShowArenaCompleteDialog("Defeat", "All squadron pilots lost. No more sorties can be flown.", "Close");
                }

                // The only way out of the loop is the exit button's handler setting
                // IsArenaClosing.
                if (IsArenaClosing)
                {
                    Debug.Log("ARENA MODE IS FINISHED!");
                    break;
                }

                // Objective text, summary text and the sortie button are refreshed only while the
                // menu is visible.
                if (MenuUI.gameObject.activeInHierarchy)
                {
                    MenuUI.UpdateObjectivesText();
                    MenuUI.UpdateSummaryText();

                    MenuUI.EnableSorties(PilotsAvailable > 0);
                }

                await UniTask.Delay(TimeSpan.FromSeconds(1), cancellationToken: this.GetCancellationTokenOnDestroy());
            }

            MenuUI.OnExitArenaPressed = null;
            MenuUI.OnTakeOffPressed = null;

            // Clears the floating origin's reference before the flight scene is unloaded below.
            flightGame.FloatingOrigin.ReferenceObject = null;
            flightGame.FloatingOrigin.ResetOrigin();

            Damageable.OnAnythingDestroyed -= OnSomethingDestroyed;

            this.IsArenaRunning = false;
            this.IsArenaSortieRunning = false;

            MenuUI.Show(false);

            // Stopped before the scene unload, after sortie flags and the destruction handler are
            // already cleared.
            StrategicTarget2.StopArenaLogic();

            await SceneManager.UnloadSceneAsync(scene);
            TinyCursor.LockState = CursorLockMode.None;

            Debug.Log("Finished Arena mode!");
        }

        /// <summary>
        /// Unlocks the cursor for the results screen, then confines it again for the menu.
        /// </summary>
        private async UniTask ShowFlightResults(ArenaFlightResults results)
        {
            TinyCursor.LockState = CursorLockMode.None;
            await ResultsScreen.ShowArenaFlightResults(results);
            TinyCursor.LockState = CursorLockMode.Confined;
        }

        /// <summary>
        /// A target name that is not loaded yields false. Capture requires player ownership;
        /// Disable is met by destruction or by ownership. Any other goal never completes.
        /// </summary>
        public static bool IsObjectiveComplete(ArenaObjective objective)
        {
            if (!StrategicTarget2.AllLoadedTargetsByMapName.TryGetValue(objective.Target, out StrategicTarget2 target)) return false;

            var playerCoalition = ArenaGame.Instance.PlayerCoalition;

            switch (objective.Goal)
            {
                case ArenaObjective.GoalTypes.Capture:
                    return target.Coalition == playerCoalition;

                case ArenaObjective.GoalTypes.Disable:
                    return target.IsTargetDestroyed || target.Coalition == playerCoalition;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Check the strategic targets and see if all of them are captured and destroyed.
        /// </summary>
        private static bool IsObjectiveListComplete(List<ArenaObjective> objectiveList)
        {
            // Checks every objective without stopping early, and returns true for an empty list.
            bool result = true;
            foreach (var item in objectiveList)
            {
                if (!IsObjectiveComplete(item)) result = false;
            }
            return result;
        }

        private void ResetSortieCounters()
        {
            blueSortieTicketBleed = 0;
            redSortieTicketBleed = 0;
            blueSortieTicketLosses = 0;
            redSortieTicketLosses = 0;
        }

        /// <summary>
        /// Once the mission is complete, destruction no longer costs tickets. Example: a destroyed
        /// Red ship costs Red 25, a helicopter 2, and an unlisted type 1.
        /// </summary>
        private void OnSomethingDestroyed(DestroyedEvent destroyedEvent)
        {
            if (IsArenaMissionComplete) return;

            int tickets = destroyedEvent.Destroyed.TargetType switch
            {
                Targeting.TargetType.Fighter => 10,
                Targeting.TargetType.Attacker => 10,
                Targeting.TargetType.Bomber => 10,
                Targeting.TargetType.Rotary => 2,
                Targeting.TargetType.SAM => 1,
                Targeting.TargetType.AAA => 1,
                Targeting.TargetType.Radar => 1,
                Targeting.TargetType.Armor => 1,
                Targeting.TargetType.Vehicle => 1,
                Targeting.TargetType.Structure => 0,
                Targeting.TargetType.Ship => 25,
                Targeting.TargetType.None => 0,
                _ => 1,
            };

            // If the destroyed target belongs to neither Blue nor Red, no tickets are taken, but
            // victory is still checked.
            var coalition = destroyedEvent.Destroyed.Target.Coalition;
            SubtractTicketsFromDestruction(coalition, tickets);
        }

        /// <summary>
        /// Losses count the full value while the total is clamped. Blue at 5 losing a fighter adds
        /// 10 to losses and leaves BlueTickets at 0.
        /// </summary>
        public void SubtractTicketsFromDestruction(Coalition coalition, int tickets)
        {
            if (coalition == Coalition.Blue)
            {
                blueSortieTicketLosses += tickets;
                BlueTickets -= tickets;
                if (BlueTickets < 0) BlueTickets = 0; 
            }
            else if (coalition == Coalition.Red)
            {
                redSortieTicketLosses += tickets;
                RedTickets -= tickets;
                if (RedTickets < 0) RedTickets = 0;
            }

            CheckVictoryConditions();
        }

        /// <summary>
        /// Bleed is capped at what remains. Blue at 5 bleeding 10 loses only 5, and its bleed
        /// counter grows by 5.
        /// </summary>
        public void SubtractTicketsFromBleed(Coalition coalition, int tickets)
        {
            if (coalition == Coalition.Blue)
            {
                int bleed = BlueTickets > tickets ? tickets : BlueTickets;
                BlueTickets -= bleed;
                blueSortieTicketBleed += bleed;
            }
            else if (coalition == Coalition.Red)
            {
                int bleed = RedTickets > tickets ? tickets : RedTickets;
                RedTickets -= bleed;
                redSortieTicketBleed += bleed;
            }

            CheckVictoryConditions();
        }

        /// <summary>
        /// Red is checked first, so if both reach zero at once the result is a victory. Completion
        /// stops the target logic and makes Update skip all ticks.
        /// </summary>
        private void CheckVictoryConditions()
        {
            if (RedTickets <= 0)
            {
                Debug.Log("Victory!");
                IsArenaMissionComplete = true;
                StrategicTarget2.StopArenaLogic();
                return;
            }
            else if (BlueTickets <= 0)
            {
                Debug.Log("Loss!");
                IsArenaMissionComplete = true;
                StrategicTarget2.StopArenaLogic();
                return;
            }
        }

        /// <summary>
        /// Returns (blue, red). Targets owned by any other coalition are not counted in either.
        /// </summary>
        public (int, int) GetCountsOfStrategicTargetsOwnedByCoalitions()
        {
            int blueCount = 0;
            int redCount = 0;

            foreach (var target in StrategicTarget2.AllLoadedTarget)
            {
                if (target.Coalition == Coalition.Red)
                {
                    redCount++;
                }
                else if (target.Coalition == Coalition.Blue)
                {
                    blueCount++;
                }
            }


            return (blueCount, redCount);
        }

        #region Strategic Ticking

        /// <summary>
        /// Every target starts the tick not contested. Each capture-capable enemy formation inside
        /// the radius removes 1 strength, so two formations remove 2. Ownership is re-read for each
        /// formation, so after a capture mid-loop the remaining formations are compared against the
        /// new owner.
        /// </summary>
        private void RunCaptureTick()
        {
            bool hasAnyVehiclesArrived = true;

            foreach (var target in StrategicTarget2.AllLoadedTarget)
            {
                target.IsBeingCaptured = false;

                foreach (var formation in Vehicles.VehicleFormation.AllFormations)
                {
                    if (formation.CanCapture && target.Coalition != formation.Coalition && Vector3.Distance(formation.Position, target.transform.position) < target.Radius)
                    {
                        target.Strength--;
                        target.Strength = Mathf.Clamp(target.Strength, 0, target.StrengthMax);

                        if (target.Strength == 0)
                        {
                            // The capturing faction comes from the formation's lead vehicle, not
                            // from its coalition.
                            CaptureTargetWithFaction(target, formation.LeadVehicle.Target.Faction);
                        }
                        else
                        {
                            // Marks the target contested so the recover tick skips it until the
                            // next capture tick clears the flag.
                            target.IsBeingCaptured |= hasAnyVehiclesArrived;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Capture sets the new faction, refills strength to StrengthMax, restores owned buildings
        /// and clears the contested flag, then posts a coloured mission message.
        /// </summary>
        public void CaptureTargetWithFaction(StrategicTarget2 target, string factionName)
        {
            target.SetFaction(factionName);
            target.Strength = target.StrengthMax;
            target.RestoreOwnedBuildings();

            string targetColorString = ColorUtility.ToHtmlStringRGB(target.Faction.Color);
            string factionColorString = FactionLoader.GetFactionColorString(factionName);
            string factionDisplayName = FactionLoader.GetFactionDisplayName(factionName);
            target.IsBeingCaptured = false;

            FlightMessages2.AddMessage($"<color=#{targetColorString}>{target.DisplayName}</color> has been captured by <color=#{factionColorString}>{factionDisplayName}</color>.", FlightMessageType.Mission);
        }

        /// <summary>
        /// Strength rises by 1 per RecoverTick, capped at StrengthMax, on targets not contested
        /// during the last capture tick.
        /// </summary>
        private void RunRecoverTick()
        {
            foreach (var target in StrategicTarget2.AllLoadedTarget)
            {
                if (!target.IsBeingCaptured)
                {
                    target.Strength++;
                    target.Strength = Mathf.Clamp(target.Strength, 0, target.StrengthMax);
                }
            }
        }

        /// <summary>
        /// The other side bleeds 10 when one coalition owns every target, and 1 when it owns a
        /// strict majority. With 7 targets, 7 / 2 is 3, so Blue owning 4 bleeds Red by 1 per tick
        /// and Blue owning 7 bleeds Red by 10.
        /// </summary>
        private void RunTicketBleedTick()
        {

            (int blueCount, int redCount) = GetCountsOfStrategicTargetsOwnedByCoalitions();
            int totalCount = StrategicTarget2.AllLoadedTarget.Count;

            if (blueCount >= totalCount)
            {
                SubtractTicketsFromBleed(Coalition.Red, 10);
            }
            else if (redCount >= totalCount)
            {
                SubtractTicketsFromBleed(Coalition.Blue, 10);
            }
            else if (blueCount > totalCount / 2)
            {
                SubtractTicketsFromBleed(Coalition.Red, 1);
            }
            else if (redCount > totalCount / 2)
            {
                SubtractTicketsFromBleed(Coalition.Blue, 1);
            }
        }

        #endregion


        #region Initialization

        /// <summary>
        /// Zero makes the first capture and recover ticks fire on the first Update after start.
        /// </summary>
        private void ResetArenaCooldowns()
        {
            recoverCooldown = 0.0f;
            captureCooldown = 0.0f;
        }

        /// <summary>
        /// Waits until the scene has loaded and at least one second has passed. The bar shows the
        /// smaller of elapsed time and load progress, so a scene loaded in 0.3 s still fills over a
        /// full second.
        /// </summary>
        private async UniTask<(Scene, FlightGame)> StartArena(float timeOfDayHours, float timeScale, LoadingScreen loadingScreen)
        {
            var op = SceneManager.LoadSceneAsync(Constants.GameScenes.G2FlightGame, LoadSceneMode.Additive);
            float t = 0.0f;
            // The wait ends once the scene has finished loading and one second has passed. The
            // displayed progress is limited by both time and actual load progress.
            while (!op.isDone || t < 1.0f)
            {
                t += Time.deltaTime;
                loadingScreen.SetProgress(Mathf.Min(t, op.progress), "FLIGHT");
                await UniTask.WaitForEndOfFrame(this.GetCancellationTokenOnDestroy());
            }

            // FlightGame's instance is read only after loading has finished.
            var scene = SceneManager.GetSceneByName(Constants.GameScenes.G2FlightGame);
            var flightGame = SingletonMonobehaviour<FlightGame>.Instance;

            // Making the flight scene active means new objects are created in it and its lighting
            // settings apply.
            SceneManager.SetActiveScene(scene);

            // Set up lighting.
            Falcon.World.Environment.Instance.SetTimeOfDayHours(timeOfDayHours);
            // Zero or 48, as chosen by RunArenaGame from TimePasses.
            Falcon.World.Environment.Instance.Timescale = timeScale;

           
            return (scene, flightGame);
        }
        #endregion
    }
}
