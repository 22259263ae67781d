/*
 * Runs the player's side of a flight: a single shared component spawns the player aircraft, feeds
 * it input every frame, and drives four flight modes (free flight, dogfight, strike, arena) as
 * async methods that return result objects. Each Run method spawns the player, attaches a
 * destroyed listener, then calls StartFlight, which reads the player aircraft and so must come
 * after the spawn. Free flight, dogfight and strike then poll kill, abort and victory flags once
 * per frame; arena simply waits for an abort. EndFlight undoes StartFlight's input registrations
 * and destroyed-event subscription. Update tracks touchdown, takeoff and rearm eligibility, and
 * the weapon-select button uses that eligibility to open the rearm dialog instead of cycling
 * weapons. The pause and rearm menus check each other's open flags so only one runs at a time, and
 * both pause the game and block game input while open.
 */
using Cysharp.Threading.Tasks;
using Falcon.Controls;
using Falcon.Damage;
using Falcon.Factions;
using Falcon.Game2.Arena2;
using Falcon.Game2.Cameras;
using Falcon.Game2.InstantAction;
using Falcon.Game2.Settings;
using Falcon.Game2.UI;
using Falcon.Targeting;
using Falcon.UniversalAircraft;
using Falcon.UI;
using Falcon.Utilities;
using Falcon.Vehicles;
using Falcon.World;
using Rewired;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Falcon.Constants;

namespace Falcon.Game2
{
    public class FlightGame : SingletonMonobehaviour<FlightGame>
    {
        /// <summary>
        /// Chosen by each Run method through StartFlight. Arena mode takes the player's coalition
        /// from ArenaGame, while every other mode treats the player as Blue. The mode also picks
        /// the pause menu's end-button label.
        /// </summary>
        public enum FlightType
        {
            Arena,
            Freeflight,
            Dogfight,
            Strike,
        }

        /// <summary>
        /// Written only by StartFlight, so it keeps the last mode after EndFlight.
        /// </summary>
        public FlightType Mode { get; private set; }

        [Header("References")]
        public PauseMenu PauseMenu;
        public RearmRefuelDialog RearmRefuel;
        public FalconCameraController Cameras;
        public FloatingOrigin FloatingOrigin;

        /// <summary>
        /// Set true by the destroyed listener that each Run method adds to the player aircraft. The
        /// mission loops read it on the next frame.
        /// </summary>
        public bool IsPlayerKilled;
        /// <summary>
        /// True from StartFlight until a loop records an outcome (death, win or loss) or EndFlight
        /// runs. After it turns false the loop keeps running and waits for an abort, which is why
        /// each outcome message tells the player to press escape.
        /// </summary>
        public bool IsMissionInProgress { get; private set; }
        /// <summary>
        /// Set by the pause menu's FinishMission result or by the rearm dialog's EndSortie action.
        /// The loops break on it, and RunArenaFlight clears it at the start.
        /// </summary>
        public bool IsFlightAborted;

        /// <summary>
        /// Updated when the player spawns and again whenever the rearm dialog returns a loadout.
        /// </summary>
        public string LastLoadout { get; private set; } = "Clean";

        public PlayerInput PlayerInput = new PlayerInput();
        public FlightResults FlightResults = new FlightResults();
        public InstantActionResults InstantResults = new InstantActionResults();

        /// <summary>
        /// Seconds since StartFlight. LogMessage uses it to timestamp flight events.
        /// </summary>
        public float FlightTime { get { return Time.time - missionStartTime; } }

        public bool IsPauseMenuOpen { get; private set; } = false;

        /// <summary>
        /// Refreshed every frame by CheckIfRearmIsAllowed while the wheels carry weight near a
        /// friendly airfield. OnTouchedDown reads it for the airfield name in its message.
        /// </summary>
        private Airfield2 LandedAtAirfield;
        private bool IsRearmAllowed;
        private bool IsRearmMenuOpen;
        private bool IsLandedNearAirfield;
        private bool IsPlayerOnGround;
        /// <summary>
        /// Starting at float.MinValue makes the first "time since touchdown" huge, so the first
        /// touchdown or takeoff always passes the one-second message threshold.
        /// </summary>
        private float TouchDownTime = float.MinValue;
        private float missionStartTime;

        /// <summary>
        /// Progress labels passed to the loading screen as each Run method moves through its setup
        /// stages.
        /// </summary>
        private const string LoadingPlayer = "INIT > PLAYER";
        private const string LoadingFactions = "INIT > FACTIONS";
        private const string LoadingAircraft = "INIT > AIRCRAFT";
        private const string LoadingVehicles = "INIT > VEHICLES";

        /// <summary>
        /// Holds the pause-button bindings made in StartFlight. EndFlight unregisters them all.
        /// </summary>
        private RewiredInputActionList inputActionList = new RewiredInputActionList();

        /// <summary>
        /// Copied from the aircraft each Update while a player exists. SwitchToDeathCamera runs
        /// from the destroyed listener and uses these last cached values instead of reading the
        /// aircraft.
        /// </summary>
        private Vector3 playerPosition = Vector3.zero;
        private Vector3 playerVelocity = Vector3.zero;

        /// <summary>
        /// Flights are sorted into these lists by coalition during RunDogfight, with the player's
        /// own flight on the blue side. The lists decide mission failure and success, and they are
        /// cleared at the start and end of each dogfight.
        /// </summary>
        private List<UniFlight> DogfightBlues = new List<UniFlight>();
        private List<UniFlight> DogfightReds = new List<UniFlight>();
        
        /// <summary>
        /// Wraps the static UniAircraft.Player, so assigning here changes the player that other
        /// code sees through that static.
        /// </summary>
        public UniAircraft PlayerAircraft
        {
            get => UniAircraft.Player;
            set => UniAircraft.Player = value;
        }

        public Coalition PlayerCoalition
        {
            get
            {
                if (Mode == FlightType.Arena)
                {
                    return ArenaGame.Instance.PlayerCoalition;
                }
                else
                {
                    return Coalition.Blue;
                }
            }
        }

        public bool HasPlayer => PlayerAircraft != null;

        /// <summary>
        /// Input events stay hooked for the component's whole lifetime, and ShutdownInput in
        /// OnDestroy removes them. The free camera is active before any flight has spawned a
        /// player.
        /// </summary>
        private void Start()
        {
            StartupInput();

            Cameras.SwitchToFreeCamera(default);
        }

        /// <summary>
        /// The order matters here. Input is applied to the aircraft first. The rearm check then
        /// refreshes LandedAtAirfield, so a touchdown message in the same frame names the current
        /// airfield. Ground transitions are found by comparing weight-on-wheels with
        /// IsPlayerOnGround. StartFlight sets that flag false, so a ramp or runway start calls
        /// OnTouchedDown on the first frame.
        /// </summary>
        private void Update()
        {
            if (HasPlayer)
            {
                // Read once so the input update, the rearm check and the transition check all see
                // the same ground state for this frame.
                bool weightOnWheels = PlayerAircraft.LandingGear.IsWeightOnWheels;

                PlayerInput.Update(Time.deltaTime, weightOnWheels);

                PlayerAircraft.FlightControls = PlayerInput.FlightInput;
                PlayerAircraft.WeaponControls = PlayerInput.WeaponInput;

                playerPosition = PlayerAircraft.transform.position;
                playerVelocity = PlayerAircraft.Rigidbody.velocity;

                IsRearmAllowed = CheckIfRearmIsAllowed(weightOnWheels);

                if (weightOnWheels && !IsPlayerOnGround)
                {
                    OnTouchedDown();
                }
                else if (!weightOnWheels && IsPlayerOnGround)
                {
                    OnTookOff();
                }
            }
        }

        private void OnDestroy()
        {
            ShutdownInput();
        }

        private Airfield2 GetAirfieldPlayerIsAt()
        {
            if (PlayerAircraft == null)
            {
                return null;
            }

            foreach (StrategicTarget2 target in StrategicTarget2.AllLoadedTarget)
            {
                if (target.IsTargetArenaActive && target.Coalition == PlayerCoalition && target.HasAirfield)
                {
                    if (Vector3.Distance(PlayerAircraft.transform.position, target.transform.position) < target.Radius)
                    {
                        return target.Airfield;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Requires PlayerAircraft to be set, because it reads the aircraft's data and transform.
        /// One registered action opens the pause menu and the other toggles a plain pause.
        /// </summary>
        private void StartFlight(FlightType mode, StartLocation startLocation)
        {
            Mode = mode;

            inputActionList.RegisterButtonJustPressed(_ => StartPauseMenu().Forget(), 57);
            inputActionList.RegisterButtonJustPressed(TogglePauseFromButton, 56);

            IsMissionInProgress = true;
            missionStartTime = Time.time;

            // This subscription is paired with the unsubscription in EndFlight.
            Damageable.OnAnythingDestroyed += ShowDestroyedMessage;

            RichPresence.SetFlightState(mode.ToString(), PlayerAircraft.Data.DisplayName);
            RichPresence.SetGameState(GameState.Flying);
            
            PlayerInput.Reset();
            // Overrides the throttle that SpawnPlayerAtPosition set. An air start ends up at 0.6;
            // ramp and runway starts get zero throttle with flaps requested.
            PlayerInput.FlightInput.Throttle = startLocation == StartLocation.Air ? 0.6f : 0;
            PlayerInput.FlightInput.AreFlapsRequested = startLocation != StartLocation.Air;

            LandedAtAirfield = null;
            IsLandedNearAirfield = false;
            // Cleared so that Update sees a change on the first grounded frame and fires
            // OnTouchedDown.
            IsPlayerOnGround = false;
            // The floating origin follows the player aircraft until EndFlight clears the
            // reference.
            FloatingOrigin.ReferenceObject = PlayerAircraft.transform;
            PlayerInput.IsInputBlockedFromGame = false;
        }

        /// <summary>
        /// RunArenaFlight passes false so the origin offset is kept between sorties. Instant-action
        /// modes pass true, which resets it.
        /// </summary>
        private void EndFlight(bool resetOrigin)
        {
            inputActionList.UnregisterAllActions();
            PlayerInput.Reset();

            IsMissionInProgress = false;
            // The elapsed time is fixed at the moment the flight ends, measured from
            // missionStartTime.
            FlightResults.SecondsElapsed = Time.time - missionStartTime;

            Damageable.OnAnythingDestroyed -= ShowDestroyedMessage;

            FloatingOrigin.ReferenceObject = null;
            if (resetOrigin)
            {
                FloatingOrigin.ResetOrigin();
            }
        }

        /// <summary>
        /// Pausing also blocks game input, so controls don't reach the aircraft while time is
        /// stopped. Resuming unblocks it.
        /// </summary>
        private void TogglePauseFromButton(InputActionEventData _)
        {
            // Avoid accidental pause/unpause under the pause menu
            if (IsPauseMenuOpen)
            {
                return;
            }

            if (GamePause.IsPaused)
            {
                PlayerInput.IsInputBlockedFromGame = false;
                GamePause.ResumeGame();
            }
            else
            {
                PlayerInput.IsInputBlockedFromGame = true;
                GamePause.PauseGame();
            }
        }

        /// <summary>
        /// Returns at once if this menu or the rearm dialog is already open, so only one modal runs
        /// at a time.
        /// </summary>
        private async UniTaskVoid StartPauseMenu()
        {
            if (IsPauseMenuOpen)
            {
                return;
            }

            if (IsRearmMenuOpen)
            {
                return;
            }

            IsPauseMenuOpen = true;

            PlayerInput.IsInputBlockedFromGame = true;
            GamePause.PauseGame();

            TinyCursor.LockState = CursorLockMode.None;

            if (Cameras.Mode == FalconCameraController.CameraMode.Photo)
            {
                Cameras.StopPhotoMode();
            }

            // Strike and dogfight show "Abort Sortie" while an outcome is still pending and "End
            // Sortie" once one has been recorded. Free flight and arena always show "End Sortie".
            string endButtonLabel = Mode switch
            {
                FlightType.Freeflight => "End Sortie",
                FlightType.Strike => IsMissionInProgress ? "Abort Sortie" : "End Sortie",
                FlightType.Dogfight => IsMissionInProgress ? "Abort Sortie" : "End Sortie",
                FlightType.Arena => "End Sortie",
                _ => "Abort Sortie",
            };

            PauseMenu.Result result = await PauseMenu.ShowPauseMenu(endButtonLabel, IsMissionInProgress);

            // A plain assignment, so any result other than FinishMission leaves the flag false
            // even if it was true before.
            IsFlightAborted = result == PauseMenu.Result.FinishMission;

            if (result == PauseMenu.Result.PhotoMode)
            {
                Cameras.StartPhotoMode();
            }

            // When aborting, input stays blocked so the aircraft gets no controls before the
            // mission loop despawns it.
            if (!IsFlightAborted)
            {
                PlayerInput.IsInputBlockedFromGame = false;
            }

            IsPauseMenuOpen = false;

            // Photo mode keeps the game paused. Every other result resumes it, and the cursor is
            // locked again in all cases.
            if (result != PauseMenu.Result.PhotoMode)
            {
                GamePause.ResumeGame();
            }

            TinyCursor.LockState = CursorLockMode.Locked;
        }

        /// <summary>
        /// If the pause menu is open, returns the current loadout name without showing the dialog.
        /// Otherwise it pauses the game and blocks input, and unlike the pause menu it always
        /// resumes and unblocks afterward, even when EndSortie sets the abort flag.
        /// </summary>
        private async UniTask<string> StartRearmRefuelMenu()
        {
            if (IsPauseMenuOpen)
            {
                return PlayerAircraft.Stores.LastLoadoutName;
            }

            IsRearmMenuOpen = true;

            PlayerInput.IsInputBlockedFromGame = true;
            GamePause.PauseGame();

            TinyCursor.LockState = CursorLockMode.None;

            RearmRefuelDialog.RearmResult result = await RearmRefuel.RunLoadoutSelector(PlayerAircraft);

            if (result.Action == RearmRefuelDialog.Action.EndSortie)
            {
                IsFlightAborted = true;
            }

            GamePause.ResumeGame();

            PlayerInput.IsInputBlockedFromGame = false;

            TinyCursor.LockState = CursorLockMode.Locked;

            IsRearmMenuOpen = false;

            // The loadout name from the dialog becomes LastLoadout and is also the method's return
            // value.
            LastLoadout = result.Loadout;
            return result.Loadout;
        }

        /// <summary>
        /// Resets both result objects, spawns the player at the chosen airfield start, then polls
        /// once per frame. Death records the loss and posts a message. Abort records damage,
        /// despawns the player and leaves the loop.
        /// </summary>
        public async UniTask<InstantActionResults> RunFreeFlight(PlayerSpawnParams playerSpawn, FreeFlightOptions freeFlightOptions, LoadingScreen loadingScreen)
        {
            // Start mission date and mark game as started
            loadingScreen.SetProgress(1, LoadingPlayer);
            InstantResults = new InstantActionResults();
            FlightResults = new FlightResults();
            InstantResults.StartMission(QuickMissionType.FreeFlight);
            GameMap map = GameLogic.Instance.LoadedMap;
            // Free flight always uses the loaded map's blue faction for the player.
            JFaction playerFaction = MapLoader.Maps[map.MapName].GetBlueFaction();

            playerSpawn.StartLocation = freeFlightOptions.StartLocation;
            playerSpawn.Airfield = freeFlightOptions.Airfield;

            // Spawn player
            SpawnPlayerAtAirfield(playerSpawn, playerFaction);

            // The listener only sets state; the loop turns IsPlayerKilled into results on its next
            // pass.
            PlayerAircraft.Damage.OnDestroyed.AddListener(() =>
            {
                SwitchToDeathCamera();
                IsPlayerKilled = true;
            });

            // Called after the spawn because StartFlight reads the player aircraft.
            StartFlight(FlightType.Freeflight, playerSpawn.StartLocation);

            loadingScreen.Close(true).Forget();

            while (true)
            {
                // This branch fires once, because it clears IsMissionInProgress. On later frames
                // control falls through to the abort check.
                if (IsPlayerKilled && IsMissionInProgress)
                {
                    FlightResults.IsPlayerKilled = true;
                    FlightResults.IsAircraftLost = true;

                    FlightMessages2.AddMessage("Crashed!", FlightMessageType.Flight, 600);
                    FlightMessages2.AddMessage("(Press escape to end mission.)", FlightMessageType.Flight, 600);

                    IsMissionInProgress = false;
                }
                else if (IsFlightAborted)
                {
                    // An aircraft that still exists counts as damaged below 95% hit points; for
                    // example, 0.94 counts as damaged and 0.96 does not.
                    if (PlayerAircraft != null)
                        FlightResults.IsAircraftDamaged = PlayerAircraft.Damage.HitPointsNormalized < 0.95f;
                    DespawnPlayer();
                    break;
                }
                // The token is tied to this component's destruction, so the await is cancelled
                // instead of the loop outliving the object.
                await UniTask.WaitForEndOfFrame(this.GetCancellationTokenOnDestroy());
            }
            EndFlight(true);
            InstantResults.CompleteMission(FlightResults);
            return InstantResults;
        }

        /// <summary>
        /// Spawns the player and up to four AI wings per side around the map's dogfight anchors. It
        /// then polls for death, abort, allied wipe-out or enemy wipe-out, and returns kill counts
        /// for the red flights.
        /// </summary>
        public async UniTask<InstantActionResults> RunDogfight(PlayerSpawnParams playerSpawn, DogfightOptions dogfightOptions, LoadingScreen loadingScreen)
        {
            // Start mission date and mark game as started
            InstantResults = new InstantActionResults();
            FlightResults = new FlightResults();
            InstantResults.StartMission(QuickMissionType.Dogfight);

            loadingScreen.SetProgress(1, LoadingFactions);
            GameMap map = GameLogic.Instance.LoadedMap;
            JFaction playerFaction = MapLoader.Maps[map.MapName].GetBlueFaction();
            JFaction redFaction = MapLoader.Maps[map.MapName].GetRedFaction();

            DogfightBlues.Clear();
            DogfightReds.Clear();

            // Create player flight path and dogfight spawn
            Vector3 anchorPosition = map.DogfightSpawns.transform.position;
            // Every AI flight flies the same orbit path, built at the map's dogfight anchor and
            // raised to the chosen altitude.
            anchorPosition.y = dogfightOptions.AltitudeMeters;
            var orbit = MissionFlyPath.CreateOrbitPath(anchorPosition, 4000, "DogfightPath");

            // Spawn planes
            loadingScreen.SetProgress(1, LoadingAircraft);
            // The anchors must be configured before BlueAnchor and RedAnchor are read below.
            map.DogfightSpawns.SetSituationForBlue(dogfightOptions.Situation);
            map.DogfightSpawns.SetDogfightSeparation(dogfightOptions.SeparationMeters);
            map.DogfightSpawns.SetDogfightAltitude(dogfightOptions.AltitudeMeters);
            // Flights of any coalition other than Blue or Red go into neither list, so they count
            // toward neither failure nor success.
            void RegisterDogfightFlight(UniFlight flight)
            {
                if (flight.Coalition == Coalition.Blue)
                {
                    DogfightBlues.Add(flight);
                }
                else if (flight.Coalition == Coalition.Red)
                {
                    DogfightReds.Add(flight);
                }
            }

            // The wing offsets are in each anchor's local space. For example, (-1000, 0, 200) from
            // the blue anchor is 1000 units to its left and 200 ahead, before the height is
            // replaced by the altitude.
            void SpawnAllPlanes(QuickMissionPlaneSpawns positions, List<Transform> path, JFaction blue, JFaction red)
            {
                FactionLoader.LoadFactionsSafe();
                Transform blueAnchor = positions.BlueAnchor;
                Transform redAnchor = positions.RedAnchor;

                // A wing with a count of zero spawns nothing and is not registered. The y value is
                // forced to the chosen altitude, so the anchor's own height is ignored. AI wings
                // use the same loadout as the player.
                void SpawnWing(Transform anchor, Vector3 offset, QuickMissionWing wing, JFaction faction)
                {
                    if (wing.Count == 0)
                    {
                        return;
                    }

                    Vector3 position = anchor.TransformPoint(offset);
                    position.y = dogfightOptions.AltitudeMeters;

                    string loadoutName = GetInstantActionLoadoutName(dogfightOptions.Loadout);

                    UniFlight flight = UniAircraftLoader.SpawnFormation(
                            new FlightSpawn(faction.Coalition == Coalition.Red
                                ? FlightSpawn.GetGenericRedName()
                                : FlightSpawn.GetGenericBlueName(),
                            wing.UnitName,
                            loadoutName,
                            wing.Count,
                            position,
                            anchor.rotation,
                            Stance.Aggressive,
                            ROEData.Fighter,
                            wing.Skill,
                            new MissionFlyPath(path)),
                        faction);

                    RegisterDogfightFlight(flight);
                }

                SpawnWing(blueAnchor, new Vector3(-200, 0, 200), dogfightOptions.AlliedWing1, blue);
                SpawnWing(blueAnchor, new Vector3(-1000, 0, 200), dogfightOptions.AlliedWing2, blue);
                SpawnWing(blueAnchor, new Vector3(800, 0, 200), dogfightOptions.AlliedWing3, blue);
                SpawnWing(blueAnchor, new Vector3(1800, 0, 600), dogfightOptions.AlliedWing4, blue);

                SpawnWing(redAnchor, new Vector3(-200, 0, 200), dogfightOptions.EnemyWing1, red);
                SpawnWing(redAnchor, new Vector3(-1000, 0, 200), dogfightOptions.EnemyWing2, red);
                SpawnWing(redAnchor, new Vector3(800, 0, 200), dogfightOptions.EnemyWing3, red);
                SpawnWing(redAnchor, new Vector3(1800, 0, 200), dogfightOptions.EnemyWing4, red);
            }

            // The player starts 300 units behind the blue anchor and 50 below the AI altitude. The
            // player's flight goes into the blue list that IsAllDestroyed checks for mission
            // failure.
            void SpawnPlayer(QuickMissionPlaneSpawns positions)
            {
                Vector3 position = positions.BlueAnchor.TransformPoint(-Vector3.forward * 300);
                position.y = dogfightOptions.AltitudeMeters - 50;
                string loadoutName = GetInstantActionLoadoutName(dogfightOptions.Loadout);

                UniFlight playerFlight = SpawnPlayerAtPosition(
                    playerSpawn.PlayerAircraftName,
                    position,
                    positions.BlueAnchor.rotation,
                    loadoutName,
                    false,
                    playerFaction);
                RegisterDogfightFlight(playerFlight);
            }

            // The player is spawned before the AI so that PlayerAircraft exists when the destroyed
            // listener is attached.
            SpawnPlayer(map.DogfightSpawns);

            // Spawn AI flights
            SpawnAllPlanes(map.DogfightSpawns, orbit.Item2, playerFaction, redFaction);

            PlayerAircraft.Damage.OnDestroyed.AddListener(() =>
            {
                SwitchToDeathCamera();
                IsPlayerKilled = true;
            });

            loadingScreen.SetProgress(1, LoadingPlayer);
            StartFlight(FlightType.Dogfight, playerSpawn.StartLocation);

            loadingScreen.Close(true).Forget();

            // Checks run in priority order: death, then abort, then allied loss, then enemy loss.
            // Each outcome clears IsMissionInProgress, so only the first one to hold shows a
            // message. If both sides are wiped out in the same frame, failure wins.
            while (true)
            {
                if (IsPlayerKilled && IsMissionInProgress)
                {
                    FlightResults.IsPlayerKilled = true;
                    FlightResults.IsAircraftLost = true;

                    FlightMessages2.AddMessage("<b>Shot down!</b>", FlightMessageType.Flight, 600);
                    FlightMessages2.AddMessage("(Press escape to end mission.)", FlightMessageType.Flight, 600);

                    IsMissionInProgress = false;
                }
                else
                {
                    if (IsFlightAborted)
                    {
                        if (PlayerAircraft != null)
                            FlightResults.IsAircraftDamaged = PlayerAircraft.Damage.HitPointsNormalized < 0.95f;
                        DespawnPlayer();
                        break;
                    }
                    else if (IsAllDestroyed(DogfightBlues) && IsMissionInProgress)
                    {
                        FlightMessages2.AddMessage("<b>MISSION FAILED!</b>", FlightMessageType.Flight, 600);
                        FlightMessages2.AddMessage("All allied aircraft destroyed!.", FlightMessageType.Flight, 600);
                        FlightMessages2.AddMessage("(Press escape to end mission.)", FlightMessageType.Flight, 600);

                        IsMissionInProgress = false;
                    }
                    else if (IsAllDestroyed(DogfightReds) && IsMissionInProgress)
                    {
                        FlightMessages2.AddMessage("<b>MISSION COMPLETE!</b>", FlightMessageType.Flight, 600);
                        FlightMessages2.AddMessage("All enemy aircraft destroyed!", FlightMessageType.Flight, 600);
                        FlightMessages2.AddMessage("(Press escape to end mission.)", FlightMessageType.Flight, 600);

                        IsMissionInProgress = false;
                    }
                }
                await UniTask.WaitForEndOfFrame(this.GetCancellationTokenOnDestroy());
            }
            EndFlight(true);
            // Victory needs a living player and every red flight destroyed. For example, three red
            // flights with three destroyed and the player alive gives true; two of three gives
            // false.
            InstantResults.Dogfight = new DogfightResults(!IsPlayerKilled && GetDestroyedCount(DogfightReds) == DogfightReds.Count, DogfightReds.Count, GetDestroyedCount(DogfightReds));
            InstantResults.CompleteMission(FlightResults);
            // Emptied so the finished flights are not held until the next dogfight.
            DogfightBlues.Clear();
            DogfightReds.Clear();
            return InstantResults;
        }

        /// <summary>
        /// Arena sorties have no loading screen and no outcome loop. The method waits only for an
        /// abort and then reports loss or damage.
        /// </summary>
        public async UniTask<FlightResults> RunArenaFlight(PlayerSpawnParams playerSpawn, string spawnLocation)
        {
            FlightResults = new FlightResults();
            IsFlightAborted = false;

            // playerSpawn.Airfield first holds the strategic target's map name. It is replaced
            // with the airfield object's name, which SpawnPlayerAtAirfield then looks up.
            StrategicTarget2 playerBase = StrategicTarget2.AllLoadedTargetsByMapName[playerSpawn.Airfield];
            playerSpawn.Airfield = playerBase.Airfield.name;

            SpawnPlayerAtAirfield(playerSpawn, FactionLoader.GetFactionByName(playerSpawn.Faction));
            
            StartFlight(FlightType.Arena, playerSpawn.StartLocation);

            PlayerAircraft.Damage.OnDestroyed.AddListener(() =>
            {
                SwitchToDeathCamera();
                IsPlayerKilled = true;

                // Subtract from available pilots
                if (IsPlayerKilled)
                {
                    // Each death in an arena sortie lowers the arena's count of available pilots
                    // by one.
                    ArenaGame.Instance.PilotsAvailable--;
                }
            });

            // Death alone does not end the sortie. The flight ends only when the abort flag is set
            // from the pause menu or the rearm dialog.
            await UniTask.WaitUntil(() => IsFlightAborted, PlayerLoopTiming.Update, this.GetCancellationTokenOnDestroy());

            // A missing aircraft counts as both lost and killed. The damage threshold here is 0.9,
            // not the 0.95 used in the other modes, so 0.92 hit points is not damage in the arena.
            if (PlayerAircraft == null)
            {
                FlightResults.IsAircraftLost = true;
                FlightResults.IsPlayerKilled = true;
            }
            else if (PlayerAircraft != null && PlayerAircraft.Damage.HitPointsNormalized < 0.9f)
            {
                FlightResults.IsAircraftDamaged = true;
            }

            // The camera moves to the free camera before the aircraft is destroyed.
            // EndFlight(false) keeps the floating-origin offset.
            Cameras.SwitchToFreeCamera(default);
            DespawnPlayer();
            EndFlight(false);
            return FlightResults;
        }

        /// <summary>
        /// Makes the chosen strategic target's critical buildings hostile and targetable, places
        /// enemy vehicle formations around it, and sends friendly convoys toward it. It spawns the
        /// player and AI strike wings at anchors computed from the start distance, then polls until
        /// every critical building is destroyed, the player dies, or the player aborts.
        /// </summary>
        public async UniTask<InstantActionResults> RunStrike(PlayerSpawnParams playerSpawn, StrikeOptions strikeOptions, LoadingScreen loadingScreen)
        {
            // Start mission date and mark game as started
            InstantResults = new InstantActionResults();
            FlightResults = new FlightResults();
            InstantResults.StartMission(QuickMissionType.Strike);

            loadingScreen.SetProgress(1, LoadingFactions);
            GameMap map = GameLogic.Instance.LoadedMap;
            JFaction playerFaction = strikeOptions.Blufor;
            JFaction redFaction = strikeOptions.Redfor;

            // Configure strategic target
            StrategicTarget2 missionTarget = StrategicTarget2.AllLoadedTargetsByMapName[strikeOptions.Target.Name];
            // The target is given to the red faction and its critical buildings made targetable.
            // Targeting is switched off again after the loop.
            missionTarget.SetFaction(strikeOptions.Redfor.Name);
            missionTarget.SetCriticalBuildingsTargetable(true);

            // Create player flight path and dogfight spawn
            var anchors = QuickMissionPlaneSpawns.GetBothDogfightAnchors(
                missionTarget.transform.position,
                missionTarget.transform.rotation,
                DogfightSituation.Neutral,
                1000,
                strikeOptions.StartDistanceMiles * Units.NauticalMilesToMeters);

            var blueAnchor = anchors.BlueMatrix;
            var redAnchor = anchors.RedMatrix;

            // Create player aircraft
            SpawnPlayerAtPosition(
                playerSpawn.PlayerAircraftName,
                blueAnchor.MultiplyPoint(new Vector3(0, -100, -250)),
                blueAnchor.rotation,
                "Strike",
                false,
                playerFaction);

            // Spawn enemy vehicles
            loadingScreen.SetProgress(1, LoadingVehicles);
            // Up to three enemy formation slots, and an empty name skips its slot. Positions are
            // in the target's local frame. Slot 0 is Radius ahead; slots 1 and 2 are Radius to the
            // left or right and 0.75·Radius ahead. For a radius of 400, slot 1 sits at (-400, 0,
            // 300).
            for (int i = 0; i < 3; i++)
            {
                if (strikeOptions.EnemyFormations[i].Length == 0)
                {
                    continue;
                }

                Vector3 spawnPosition;

                switch (i)
                {
                    case 0:
                        spawnPosition = missionTarget.transform.TransformPoint(new Vector3(0, 0, missionTarget.Radius));
                        break;
                    case 1:
                        spawnPosition = missionTarget.transform.TransformPoint(new Vector3(-missionTarget.Radius, 0, missionTarget.Radius * 0.75f));
                        break;
                    case 2:
                        spawnPosition = missionTarget.transform.TransformPoint(new Vector3(missionTarget.Radius, 0, missionTarget.Radius * 0.75f));
                        break;
                    default:
                        spawnPosition = missionTarget.transform.TransformPoint(new Vector3(0, 0, -missionTarget.Radius * 0.75f));
                        break;
                }

                Formation f = redFaction.GetFormationByName(strikeOptions.EnemyFormations[i]);
                JVehicle.SpawnVehicleFormation(
                    f.ShortName,
                    f.Type,
                    f.Groups,
                    redFaction,
                    spawnPosition,
                    missionTarget.transform.rotation);
            }

            // Spawn friendly convoy units
            for (int i = 0; i < 3; i++)
            {
                if (strikeOptions.FriendlyFormations[i].Length == 0)
                {
                    continue;
                }

                Vector3 spawnPosition;

                switch (i)
                {
                    case 0:
                        spawnPosition = missionTarget.transform.TransformPoint(new Vector3(0, 0, 5000));
                        break;
                    case 1:
                        spawnPosition = missionTarget.transform.TransformPoint(new Vector3(-1000, 0, 5200));
                        break;
                    case 2:
                        spawnPosition = missionTarget.transform.TransformPoint(new Vector3(1000, 0, 5200));
                        break;
                    default:
                        spawnPosition = missionTarget.transform.TransformPoint(new Vector3(0, 0, 5800));
                        break;
                }

                Formation f = playerFaction.GetFormationByName(strikeOptions.FriendlyFormations[i]);

                VehicleFormation convoy = JVehicle.SpawnVehicleFormation(
                    f.ShortName,
                    f.Type,
                    f.Groups,
                    playerFaction,
                    spawnPosition,
                    Quaternion.LookRotation(-missionTarget.transform.forward, Vector3.up));

                Vector3 toTarget = missionTarget.transform.position - spawnPosition;
                // The convoy stops 2/3·Radius short of the target center. For a radius of 600 and
                // a spawn 5000 away, distance = 5000 − (600 − 200) = 4600, which leaves the stop
                // point 400 from the center, inside the radius.
                float distance = toTarget.magnitude - (missionTarget.Radius - missionTarget.Radius / 3);
                Vector3 point = spawnPosition + toTarget.normalized * distance;

                convoy.MoveToPosition(point);
            }

            // Create waypoints and spawn AI aircraft for strike role
            loadingScreen.SetProgress(1, LoadingAircraft);
            // The AI orbit is centered on the target at the blue anchor's height.
            Vector3 anchorPosition = missionTarget.transform.position;
            anchorPosition.y = blueAnchor.MultiplyPoint(Vector3.zero).y;
            var orbit = MissionFlyPath.CreateOrbitPath(anchorPosition, 4000, "StrikeTarget");

            // Like the dogfight wings: an empty wing is skipped, and each wing flies the shared
            // orbit with the "Strike" loadout. These flights are not tracked for the outcome.
            void SpawnStrikeWing(Vector3 position, Quaternion rotation, QuickMissionWing wing, JFaction faction)
            {
                if (wing.Count == 0)
                {
                    return;
                }

                UniAircraftLoader.SpawnFormation(
                    new FlightSpawn(
                        faction.Coalition == Coalition.Red
                            ? FlightSpawn.GetGenericRedName()
                            : FlightSpawn.GetGenericBlueName(),
                        wing.UnitName,
                        "Strike",
                        wing.Count,
                        position,
                        rotation,
                        Stance.Aggressive,
                        ROEData.Fighter,
                        wing.Skill,
                        new MissionFlyPath(orbit.Item2)),
                    faction);
            }

            SpawnStrikeWing(blueAnchor.MultiplyPoint(new Vector3(-200, 0, 200)), blueAnchor.rotation, strikeOptions.AlliedWing1, playerFaction);
            SpawnStrikeWing(blueAnchor.MultiplyPoint(new Vector3(-1000, 0, 200)), blueAnchor.rotation, strikeOptions.AlliedWing2, playerFaction);
            SpawnStrikeWing(redAnchor.MultiplyPoint(new Vector3(-200, 0, 200)), redAnchor.rotation, strikeOptions.EnemyWing1, redFaction);
            SpawnStrikeWing(redAnchor.MultiplyPoint(new Vector3(-1000, 0, 200)), redAnchor.rotation, strikeOptions.EnemyWing2, redFaction);

            // Add player aircraft events/messages
            loadingScreen.SetProgress(1, LoadingPlayer);
            // A local flag captured by the event handler below. It is set only while the mission
            // is still in progress, so destruction after the player's death does not count.
            bool isMissionTargetDestroyed = false;

            PlayerAircraft.Damage.OnDestroyed.AddListener(() =>
            {
                SwitchToDeathCamera();
                IsPlayerKilled = true;
            });

            missionTarget.OnAllCriticalBuildingsDestroyed += _ =>
            {
                if (IsMissionInProgress)
                {
                    isMissionTargetDestroyed = true;
                }
            };

            StartFlight(FlightType.Strike, playerSpawn.StartLocation);

            loadingScreen.Close(true).Forget();

            // Same priority as the dogfight loop: death, then abort, then target destroyed. Each
            // outcome clears IsMissionInProgress, so its message appears once.
            while (true)
            {
                if (IsPlayerKilled && IsMissionInProgress)
                {
                    FlightResults.IsPlayerKilled = true;
                    FlightResults.IsAircraftLost = true;

                    FlightMessages2.AddMessage("<b>Shot down!</b>", FlightMessageType.Flight, 600);
                    FlightMessages2.AddMessage("(Press escape to end mission.)", FlightMessageType.Flight, 600);

                    IsMissionInProgress = false;
                }
                else
                {
                    if (IsFlightAborted)
                    {
                        if (PlayerAircraft != null)
                            FlightResults.IsAircraftDamaged = PlayerAircraft.Damage.HitPointsNormalized < 0.95f;
                        DespawnPlayer();
                        break;
                    }
                    else if (isMissionTargetDestroyed && IsMissionInProgress)
                    {
                        FlightMessages2.AddMessage("<b>MISSION COMPLETE!</b>", FlightMessageType.Flight, 600);
                        FlightMessages2.AddMessage("(Press escape to end mission.)", FlightMessageType.Flight, 600);

                        IsMissionInProgress = false;
                    }
                }
                await UniTask.WaitForEndOfFrame(this.GetCancellationTokenOnDestroy());
            }
            missionTarget.SetCriticalBuildingsTargetable(false);

            EndFlight(true);
            // Success is a living player with the target destroyed. The single & gives the same
            // value as && for these two bools.
            InstantResults.Strike = new StrikeResults(missionTarget.GetCriticalTargetCount(), missionTarget.GetCriticalTargetDestroyedCount(), !IsPlayerKilled & isMissionTargetDestroyed);
            InstantResults.CompleteMission(FlightResults);
            return InstantResults;
        }
        /// <summary>
        /// Air starts place the aircraft 2000 units back along the runway heading and 300 above the
        /// runway spawn point; a runway spawn at height 50 gives a start height of 350. Runway and
        /// ramp starts snap to the ground. Any other start location spawns nothing.
        /// </summary>
        public void SpawnPlayerAtAirfield(PlayerSpawnParams playerParams, JFaction faction)
        {
            Airfield2 airfield = GameLogic.Instance.LoadedMap.GetAirfieldByMapName(playerParams.Airfield);

            switch (playerParams.StartLocation)
            {
                default:
                    return;
                case StartLocation.Air:
                    (Vector3 position, Quaternion rotation) = airfield.GetRunwaySpawn();
                    Vector3 finalPosition = position;

                    float heightAbove = finalPosition.y + 300;
                    // Moving back along the runway's forward direction leaves the aircraft
                    // pointing toward the runway.
                    finalPosition -= rotation * Vector3.forward * 2000;
                    finalPosition.y = heightAbove;

                    SpawnPlayerAtPosition(playerParams.PlayerAircraftName, finalPosition, rotation, playerParams.LoadoutName, false, faction);
                    break;
                case StartLocation.Runway:
                    (Vector3 posRunway, Quaternion rotRunway) = airfield.GetRunwaySpawn();
                    SpawnPlayerAtPosition(playerParams.PlayerAircraftName, posRunway, rotRunway, playerParams.LoadoutName, true, faction);
                    break;
                case StartLocation.Ramp:
                    (Vector3 rampPosition, Quaternion rampRotation) = airfield.GetRampSpawn();
                    SpawnPlayerAtPosition(playerParams.PlayerAircraftName, rampPosition, rampRotation, playerParams.LoadoutName, true, faction);
                    break;
            }
        }

        /// <summary>
        /// Returns null without spawning when the aircraft name has no data. Grounded spawns take
        /// the terrain height minus the aircraft's SpawnOffset. The flight is named after the
        /// player's wing name, and the aircraft is named "&lt;wing&gt; 1 (&lt;Steam name&gt;)".
        /// </summary>
        public UniFlight SpawnPlayerAtPosition(string aircraftName, Vector3 position, Quaternion rotation, string loadout, bool isGrounded, JFaction faction, int count = 1)
        {
            UniAircraftData data = UniAircraftLoader.GetAircraftData(aircraftName);
            if (data == null)
            {
                return null;
            }

            Vector3 spawnPosition = position;

            if (isGrounded)
            {
                spawnPosition.y = TerrainTools.GetTerrainHeightAtPosition(spawnPosition);
                spawnPosition.y -= data.SpawnOffset;
            }

            UniFlight flight = null;
            UniAircraft spawnedPlayer = null;

            if (count == 1)
            {
                flight = new UniFlight(GameSettings.Player.WingName, Stance.Defensive, ROEData.Attacker);

                spawnedPlayer = UniAircraftLoader.SpawnAircraft(
                    GameSettings.Player.WingName + " 1 (" + GameSettings.Player.SteamName + ")",
                    aircraftName,
                    faction,
                    PilotSkill.Ace,
                    spawnPosition,
                    rotation,
                    !isGrounded);
                spawnedPlayer.Stores.LoadLoadout(loadout);

                LastLoadout = loadout;
            }

            // The aircraft is added to the flight before it becomes the player, so the returned
            // flight already holds it.
            flight.AddAircraft(spawnedPlayer);

            SetNewPlayerAircraft(spawnedPlayer);

            // A fresh input object: zero throttle on the ground, 0.8 in the air. StartFlight later
            // overrides the throttle.
            PlayerInput.FlightInput = new FlightInput(true);
            PlayerInput.FlightInput.Throttle = isGrounded ? 0 : 0.8f;

            // Grounded aircraft are pitched by their SpawnRotation about the world right axis and
            // start at rest.
            if (isGrounded)
            {
                PlayerAircraft.transform.Rotate(Vector3.right * -data.SpawnRotation, Space.World);
                PlayerAircraft.Rigidbody.velocity = Vector3.zero;
            }

            return flight;
        }

        /// <summary>
        /// The old player is replaced before it re-applies gameplay settings, so it re-applies them
        /// as a non-player aircraft. The new aircraft then applies its own settings and becomes the
        /// camera's ownship.
        /// </summary>
        public void SetNewPlayerAircraft(UniAircraft newPlayer)
        {
            UniAircraft lastPlayer = UniAircraft.Player;

            // Set new player
            PlayerAircraft = newPlayer;

            // Update old player
            if (lastPlayer != null)
            {
                lastPlayer.ApplyGameplaySettings();
            }

            PlayerAircraft.ApplyGameplaySettings();

            // Give cameras our new ownship
            Cameras.SetNewOwnship(PlayerAircraft);
        }

        /// <summary>
        /// A takeoff within one second of the last touchdown shows no message, so a bounce stays
        /// quiet. Touching down at 10.0 and lifting off at 10.4 gives 0.4 s, so nothing is shown.
        /// </summary>
        private void OnTookOff()
        {
            IsPlayerOnGround = false;

            double timeSinceLanded = Time.time - TouchDownTime;
            if (timeSinceLanded > 1.0)
            {
                FlightMessages2.AddMessage("Took off", FlightMessageType.Flight, 5);
            }
        }

        /// <summary>
        /// The threshold is measured from the previous touchdown, and TouchDownTime is updated on
        /// every touchdown. Bounces at 10.0, 10.6 and 11.3 show a message only for the first.
        /// </summary>
        private void OnTouchedDown()
        {
            IsPlayerOnGround = true;

            double timeSinceLanded = Time.time - TouchDownTime;
            if (timeSinceLanded > 1.0)
            {
                if (IsLandedNearAirfield)
                {
                    FlightMessages2.AddMessage("Touched down at " + LandedAtAirfield.DisplayName, FlightMessageType.Flight, 5);
                }
                else
                {
                    FlightMessages2.AddMessage("Touched down", FlightMessageType.Flight, 5);
                }
            }

            TouchDownTime = Time.time;
        }

        /// <summary>
        /// Unity's Destroy takes effect later in the frame, but the reference is cleared at once,
        /// so HasPlayer is false right away.
        /// </summary>
        public void DespawnPlayer()
        {
            if (PlayerAircraft != null)
            {
                Destroy(PlayerAircraft.gameObject);
            }

            PlayerAircraft = null;
        }

        /// <summary>
        /// Any loadout value not listed maps to "Clean".
        /// </summary>
        private string GetInstantActionLoadoutName(DogfightLoadouts loadouts)
        {
            return loadouts switch
            {
                DogfightLoadouts.GunsOnly => "Clean",
                DogfightLoadouts.Dogfight => "Dogfight",
                DogfightLoadouts.AirSuperiority => "Air Superiority",
                _ => "Clean",
            };
        }

        public bool GetIsLandedAtAirfield()
        {
            return IsLandedNearAirfield;
        }

        public bool GetIsRearmAllowed()
        {
            return IsRearmAllowed;
        }

        /// <summary>
        /// Besides returning eligibility, this refreshes LandedAtAirfield and IsLandedNearAirfield
        /// every frame. Rearm needs weight on wheels at a friendly airfield, speed under 1 m/s and
        /// throttle under 0.05. For example, 0.8 m/s at 0.02 throttle qualifies. playerVelocity was
        /// cached earlier in the same Update.
        /// </summary>
        private bool CheckIfRearmIsAllowed(bool isWeightOnWheels)
        {
            bool rearmState = false;
            if (isWeightOnWheels)
            {
                Airfield2 airfieldPlayerIsAt = GetAirfieldPlayerIsAt();
                if (airfieldPlayerIsAt != null)
                {
                    LandedAtAirfield = airfieldPlayerIsAt;
                    IsLandedNearAirfield = true;

                    rearmState = IsLandedNearAirfield && playerVelocity.magnitude < 1.0f && PlayerInput.FlightInput.ThrottleSafe < 0.05f;
                }
                else
                {
                    LandedAtAirfield = null;
                    IsLandedNearAirfield = false;
                }
            }
            else
            {
                // clear just in case
                LandedAtAirfield = null;
                IsLandedNearAirfield = false;
            }

            return rearmState;
        }

        /// <summary>
        /// Aims at where the aircraft would be half a second later at its cached velocity, kept no
        /// lower than the terrain. The camera sits 500 units away in a random direction whose
        /// vertical part is clamped to ±0.2 before normalizing, which biases it toward the
        /// horizontal. The camera is also kept at least 100 above the terrain.
        /// </summary>
        private void SwitchToDeathCamera()
        {
            Vector3 playerHorizontalPos = playerPosition + playerVelocity * 0.5f;
            playerHorizontalPos.y = Mathf.Max(TerrainTools.GetTerrainHeightAtPosition(playerHorizontalPos), playerHorizontalPos.y);

            Vector3 randDir = UnityEngine.Random.onUnitSphere;
            randDir.y = Mathf.Clamp(randDir.y, -0.2f, 0.2f);
            randDir = randDir.normalized * 500;

            Vector3 cameraPos = playerHorizontalPos + randDir;
            cameraPos.y = Mathf.Max(TerrainTools.GetTerrainHeightAtPosition(cameraPos) + 100, cameraPos.y);

            Quaternion cameraRot = Quaternion.LookRotation((playerHorizontalPos - cameraPos).normalized, Vector3.up);

            Cameras.SwitchToFreeCamera(default);
            Cameras.SetFreeCameraPosition(cameraPos, cameraRot);
        }

        /// <summary>
        /// Objects that suppress global messages are skipped unless their target is marked
        /// important. With no aggressor the entry reads "crashed". Otherwise the kill is logged
        /// with owner Player when the aggressor equals PlayerAircraft.Target. In every other case
        /// the owner is Ally when the aggressor shares the player's coalition and Enemy when it
        /// does not.
        /// </summary>
        private void ShowDestroyedMessage(DestroyedEvent destroyedEvent)
        {
            Damageable destroyed = destroyedEvent.Destroyed;
            Target aggressor = destroyed.MostRecentDamage.SourceTarget;

            if (destroyed.SuppressGlobalMessages && destroyed.Target != null && !destroyed.Target.IsImportant)
            {
                return;
            }

            bool displayingPlayerTargeted = PlayerAircraft != null && aggressor == PlayerAircraft.Target;
            bool playerGotKill = aggressor != null && aggressor.Coalition == PlayerCoalition;

            string colorStrVictim = destroyed.Target != null
                ? FactionLoader.GetFactionColorString(destroyed.Target.Faction)
                : ColorUtility.ToHtmlStringRGB(Color.white);
            string colorStrAggressor = aggressor != null
                ? FactionLoader.GetFactionColorString(aggressor.Faction)
                : ColorUtility.ToHtmlStringRGB(Color.white);

            if (aggressor == null)
            {
                LogMessage($"<color=#{colorStrVictim}>{destroyed.name}</color> crashed.");
                return;
            }

            if (displayingPlayerTargeted)
            {
                LogMessage($"<color=#{colorStrAggressor}>{aggressor.name}</color> [{destroyed.MostRecentDamage.Weapon}] <color=#{colorStrVictim}>{destroyed.name}</color>");
                FlightResults.AddDestroyedTarget(destroyed.name, destroyed.TargetType, FlightResults.KillLogOwner.Player);
            }
            else if (PlayerAircraft != null && destroyedEvent.Destroyed == PlayerAircraft.Damage)
            {
                LogMessage($"<color=#{colorStrAggressor}>{aggressor.name}</color> [{destroyed.MostRecentDamage.Weapon}] <color=#{colorStrVictim}>{destroyed.name}</color>");
                FlightResults.AddDestroyedTarget(destroyed.name, destroyed.TargetType, playerGotKill ? FlightResults.KillLogOwner.Ally : FlightResults.KillLogOwner.Enemy);
            }
            else
            {
                LogMessage($"<color=#{colorStrAggressor}>{aggressor.name}</color> [{destroyed.MostRecentDamage.Weapon}] <color=#{colorStrVictim}>{destroyed.name}</color>");
                FlightResults.AddDestroyedTarget(destroyed.name, destroyed.TargetType, playerGotKill ? FlightResults.KillLogOwner.Ally : FlightResults.KillLogOwner.Enemy);
            }
        }

        /// <summary>
        /// Paired with ShutdownInput, which unhooks the same handlers in OnDestroy.
        /// </summary>
        private void StartupInput()
        {
            PlayerInput.InitializeInput();

            PlayerInput.OnGearToggled += OnGearToggled;
            PlayerInput.WeaponInput.OnWeaponReleased += OnWeaponReleased;
            PlayerInput.WeaponInput.OnSelectNextWeapon += OnSelectNextWeapon;
            PlayerInput.WeaponInput.OnLockFront += OnLockFront;
            PlayerInput.WeaponInput.OnUnlock += OnUnlock;
        }

        private void ShutdownInput()
        {
            PlayerInput.OnGearToggled -= OnGearToggled;
            PlayerInput.WeaponInput.OnWeaponReleased -= OnWeaponReleased;
            PlayerInput.WeaponInput.OnSelectNextWeapon -= OnSelectNextWeapon;
            PlayerInput.WeaponInput.OnLockFront -= OnLockFront;
            PlayerInput.WeaponInput.OnUnlock -= OnUnlock;

            PlayerInput.ShutdownInput();
        }

        /// <summary>
        /// On the ground, the gear button toggles flaps only in Both mode. In the air it toggles
        /// the gear. Raising the gear also retracts the flaps in Raise or Both mode, and lowering
        /// it extends them in Lower or Both mode.
        /// </summary>
        private void OnGearToggled()
        {
            if (PlayerAircraft == null)
            {
                return;
            }

            bool isLowered = PlayerAircraft.LandingGear.IsGearLowered;
            AutoGearFlapsMode autoGearFlapsMode = GameSettings.Controls.AutoGearFlapsMode;

            if (PlayerAircraft.LandingGear.IsWeightOnWheels)
            {
                // If on the ground, toggle the flaps
                if (autoGearFlapsMode == AutoGearFlapsMode.Both)
                {
                    PlayerInput.FlightInput.AreFlapsRequested = !PlayerInput.FlightInput.AreFlapsRequested;
                }
            }
            else
            {
                // If in the air, toggle the gear
                if (isLowered)
                {
                    PlayerAircraft.LandingGear.SetGearLowered(false);

                    if (autoGearFlapsMode == AutoGearFlapsMode.Raise || autoGearFlapsMode == AutoGearFlapsMode.Both)
                    {
                        PlayerInput.FlightInput.AreFlapsRequested = false;
                    }
                }
                else
                {
                    PlayerAircraft.LandingGear.SetGearLowered(true);

                    if (autoGearFlapsMode == AutoGearFlapsMode.Lower || autoGearFlapsMode == AutoGearFlapsMode.Both)
                    {
                        PlayerInput.FlightInput.AreFlapsRequested = true;
                    }
                }
            }
        }

        private void OnWeaponReleased()
        {
            if (PlayerAircraft == null)
            {
                return;
            }

            // Fire weapon
            PlayerAircraft.FireControl.ReleaseWeapon();
        }

        /// <summary>
        /// This button doubles as the rearm trigger. While rearm is allowed and the dialog is
        /// closed, it opens the dialog instead of cycling weapons.
        /// </summary>
        private void OnSelectNextWeapon()
        {
            if (PlayerAircraft == null)
            {
                return;
            }

            if (IsRearmAllowed && !IsRearmMenuOpen)
            {
                StartRearmRefuelMenu().Forget();
            }
            else
            {
                PlayerAircraft.FireControl.SelectNextWeapon();
            }
        }

        private void OnLockFront()
        {
            if (PlayerAircraft == null)
            {
                return;
            }

            PlayerAircraft.LockTargetInPlayerCameraDirection();
        }

        private void OnUnlock()
        {
            if (PlayerAircraft == null)
            {
                return;
            }

            PlayerAircraft.UnlockTarget();
        }

        /// <summary>
        /// Shows the message for 5 seconds and records it with a FlightTime timestamp in the
        /// current results.
        /// </summary>
        private void LogMessage(string message)
        {
            FlightMessages2.AddMessage(message, FlightMessageType.Flight, 5);
            FlightResults.FlightEvents.Add(new FlightEvent(FlightTime, message));
        }

        /// <summary>
        /// An empty list returns true. With &amp;=, every flight is checked rather than stopping at
        /// the first survivor.
        /// </summary>
        internal static bool IsAllDestroyed(List<UniFlight> flights)
        {
            bool allDestroyed = true;
            foreach (UniFlight flight in flights)
            {
                allDestroyed &= flight.IsDestroyed;
            }

            return allDestroyed;
        }

        /// <summary>
        /// Counts flights whose IsDestroyed is true; an empty list gives 0.
        /// </summary>
        internal static int GetDestroyedCount(List<UniFlight> flights)
        {
            int destroyedCount = 0;
            foreach (UniFlight flight in flights)
            {
                if (flight.IsDestroyed)
                {
                    destroyedCount++;
                }
            }

            return destroyedCount;
        }
    }
}
