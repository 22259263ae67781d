/*
 * Runs a test scene for the universal aircraft. Awake builds one PlayerInput, and each frame its
 * flight and weapon controls go to whichever aircraft is currently Player. J and K spawn an enemy
 * or a friendly formation from spawn data edited in the inspector, but only if none is alive.
 * Either key then moves ownship, cameras and the floating origin onto that formation's lead, and O
 * points Player back at the starting aircraft. Gear and weapon events are passed to Player only
 * while it exists and its pilots have not ejected.
 */
using Falcon.Game2;
using Falcon.Game2.Cameras;
using Falcon.Game2.Settings;
using Falcon.Game2.UI;
using Falcon.Factions;
using Falcon.World;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Falcon.UniversalAircraft
{
    /// <summary>
    /// Serializable so each formation's settings can be edited as a nested block in the inspector;
    /// the field initializers are the values a new block starts with.
    /// </summary>
    [Serializable]
    public class UniTesterSpawnData
    {
        public string Name = "";
        public string Aircraft = "AV8B";
        public string Loadout = "Strike";
        public string Faction = "USA";
        public PilotSkill Skill = PilotSkill.Veteran;
        public int FormationSize = 1;
        public Stance Stance = Stance.Defensive;
        public ROEData RulesOfEngagement;
        /// <summary>
        /// Chooses the mission SpawnNewFormation starts after spawning; Idle keeps the spawn's idle
        /// mission, and any value other than FlyPath or CombatAirPatrol only logs an error.
        /// </summary>
        public MissionType Mission = MissionType.Idle;
    }

    public class UniTesterController : SingletonMonobehaviour<UniTesterController>
    {
        public UniAircraft Player;
        [Space]
        public UniTesterSpawnData EnemySpawnData = new UniTesterSpawnData();
        public Transform EnemySpawn;
        public List<Transform> EnemyWaypoints = new List<Transform>();
        public UniTesterSpawnData PlayerSpawnData = new UniTesterSpawnData();
        [Space]
        public Transform PlayerSpawn;
        public List<Transform> PlayerWaypoints = new List<Transform>();

        public FalconCameraController Cameras;

        private PlayerInput playerInput;
        /// <summary>
        /// Holds the aircraft assigned in the inspector at Awake, so the O key can return Player to
        /// it after ownship has moved to a spawned lead.
        /// </summary>
        private UniAircraft testbed;
        private UniFlight enemyFlight;
        private UniFlight playerFlight;

        /// <summary>
        /// Gate used by Update and every input handler: commands go through only while an aircraft
        /// is owned and its pilots remain aboard.
        /// </summary>
        private bool IsPlayerCommandAllowed
        {
            get
            {
                return Player != null && !Player.ArePilotsEjected;
            }
        }

        private void Awake()
        {
            playerInput = new PlayerInput();
            playerInput.InitializeInput();
            playerInput.Reset();
            playerInput.OnGearToggled += ToggleGear;

            playerInput.WeaponInput.OnLockFront += LockFront;
            playerInput.WeaponInput.OnUnlock += Unlock;
            playerInput.WeaponInput.OnSelectNextWeapon += SelectNextWeapon;
            playerInput.WeaponInput.OnWeaponReleased += ReleaseWeapon;

            testbed = Player;
        }

        private void Start()
        {
            // Replaces any inspector reference with the controller found in the scene;
            // SetPlayerOwnship relies on this having run before J or K is pressed.
            Cameras = FindObjectOfType<FalconCameraController>();
            if (Player != null)
            {
                Cameras.SetNewViewTarget(Player.Viewable);
            }
        }

        private void OnDestroy()
        {
            playerInput.ShutdownInput();
            playerInput.OnGearToggled -= ToggleGear;

            playerInput.WeaponInput.OnLockFront -= LockFront;
            playerInput.WeaponInput.OnSelectNextWeapon -= SelectNextWeapon;
            playerInput.WeaponInput.OnWeaponReleased -= ReleaseWeapon;
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.O))
            {
                // Restores the original aircraft as Player, but unlike SetPlayerOwnship it leaves
                // cameras, UniAircraft.Player and the floating origin on the previous ownship.
                Player = testbed;
            }

            if (Input.GetKeyDown(KeyCode.J))
            {
                // A new formation is spawned only when none exists or the previous one is
                // destroyed; otherwise the key just takes over the existing lead again.
                if (enemyFlight == null || enemyFlight.IsDestroyed)
                {
                    enemyFlight = SpawnNewFormation(EnemySpawn, EnemyWaypoints, EnemySpawnData);
                }
                SetPlayerOwnship(enemyFlight.Lead);
            }

            if (Input.GetKeyDown(KeyCode.K))
            {
                if (playerFlight == null || playerFlight.IsDestroyed)
                {
                    playerFlight = SpawnNewFormation(PlayerSpawn, PlayerWaypoints, PlayerSpawnData);
                }
                SetPlayerOwnship(playerFlight.Lead);
            }

            playerInput.Update(Time.deltaTime, false);

            if (IsPlayerCommandAllowed)
            {
                // Assigned every frame rather than once, so a newly spawned or restored Player
                // picks up the shared input objects without extra wiring.
                Player.FlightControls = playerInput.FlightInput;
                Player.WeaponControls = playerInput.WeaponInput;
                Player.FireControl.Gun.UseAimAssist = false;
            }
        }

        private UniFlight SpawnNewFormation(Transform position, System.Collections.Generic.List<Transform> path, UniTesterSpawnData spawnData)
        {
            FactionLoader.LoadFactions();
            // Every formation starts idle; the switch below may replace that mission with a path
            // built from the waypoint list or a patrol.
            FlightSpawn spawn = new FlightSpawn(spawnData.Name, spawnData.Aircraft, spawnData.Loadout, spawnData.FormationSize, position.position,
                                                position.rotation, spawnData.Stance, spawnData.RulesOfEngagement, spawnData.Skill,
                                                new MissionIdle(2000f));

            JFaction faction = FactionLoader.GetFactionByName(spawnData.Faction);
            UniFlight flight = UniAircraftLoader.SpawnFormation(spawn, faction);

            switch (spawnData.Mission)
            {
                case MissionType.FlyPath:
                    {
                        flight.StartNewMission(new MissionFlyPath(path));
                    }
                    break;
                case MissionType.CombatAirPatrol:
                    {
                        flight.StartNewMission(new MissionCombatAirPatrol(1000));
                    }
                    break;
                case MissionType.Idle:
                    break;
                default:
                    {
                        Debug.LogError($"UniTesterController: No implementation for mission type {spawnData.Mission}!");
                    }
                    break;
            }

            return flight;
        }

        private void SetPlayerOwnship(UniAircraft aircraft)
        {
            Player = aircraft;
            // The static UniAircraft.Player is updated alongside the local field, and the floating
            // origin is re-anchored to the new ownship's transform.
            UniAircraft.Player = Player;
            Cameras.SetNewOwnship(Player);
            Cameras.SetNewViewTarget(Player.Viewable);
            FloatingOrigin.Instance.ReferenceObject = Player.transform;
        }

        private void ToggleGear()
        {
            if (!IsPlayerCommandAllowed)
            {
                return;
            }

            // Example with mode Raise: if the gear is down, it is raised and the flaps request is
            // cleared; if the gear is up, it is lowered and flaps stay as they were, because Raise
            // does not match the lowering branch.
            bool gearLowered = Player.LandingGear.IsGearLowered;

            AutoGearFlapsMode autoGearFlapsMode = GameSettings.Controls.AutoGearFlapsMode;
            if (gearLowered)
            {
                Player.LandingGear.SetGearLowered(false);
                if (autoGearFlapsMode == AutoGearFlapsMode.Raise || autoGearFlapsMode == AutoGearFlapsMode.Both)
                {
                    playerInput.FlightInput.AreFlapsRequested = false;
                }
            }
            else
            {
                Player.LandingGear.SetGearLowered(true);
                if (autoGearFlapsMode == AutoGearFlapsMode.Lower || autoGearFlapsMode == AutoGearFlapsMode.Both)
                {
                    playerInput.FlightInput.AreFlapsRequested = true;
                }
            }
        }

        private void LockFront()
        {
            if (IsPlayerCommandAllowed)
            {
                Player.LockTargetInPlayerCameraDirection();
            }
        }

        private void Unlock()
        {
            if (IsPlayerCommandAllowed)
            {
                Player.UnlockTarget();
            }
        }

        private void SelectNextWeapon()
        {
            if (IsPlayerCommandAllowed)
            {
                Player.FireControl.SelectNextWeapon();
            }
        }

        private void ReleaseWeapon()
        {
            if (IsPlayerCommandAllowed)
            {
                Player.FireControl.ReleaseWeapon();
            }
        }
    }
}
