/*
 * Runs one quick mission from start to finish. RunQuickMission first awaits StartFlight, which
 * loads the flight scene additively while driving the loading screen, makes it the active scene
 * and applies the chosen time of day. It then hands control to the FlightGame method for the
 * selected mission type and unloads the scene when that returns. The remaining classes are plain
 * option holders that make up QuickMissionParams, each with defaults for its fields.
 */
using System.Linq;
using Cysharp.Threading.Tasks;
using Cysharp.Threading.Tasks.Linq;
using Falcon.Constants;
using Falcon.Factions;
using Falcon.Stores;
using Falcon.UniversalAircraft;
using Falcon.World;
using Steamworks;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

namespace Falcon.Game2.InstantAction
{
	public class QuickMissionGame : SingletonMonobehaviour<QuickMissionGame>
	{
		/// <summary>
		/// Locks the cursor for the whole flight and releases it only after the scene has been
		/// unloaded. A Mission value outside the three handled cases runs nothing: the scene is
		/// still unloaded and the result is null.
		/// </summary>
		public async UniTask<InstantActionResults> RunQuickMission(QuickMissionParams missionParams, Falcon.UI.LoadingScreen loadingScreen)
		{
			(Scene scene, FlightGame flightGame) = await StartFlight(missionParams.Options.TimeOfDay, loadingScreen);
			TinyCursor.LockState = CursorLockMode.Locked;
			InstantActionResults results = null;

			switch (missionParams.Options.Mission)
			{
				case QuickMissionType.FreeFlight:
					results = await flightGame.RunFreeFlight(missionParams.Player, missionParams.FreeFlight, loadingScreen);
					break;

				case QuickMissionType.Dogfight:
					results = await flightGame.RunDogfight(missionParams.Player, missionParams.Dogfight, loadingScreen);
					break;

				case QuickMissionType.Strike:
					results = await flightGame.RunStrike(missionParams.Player, missionParams.Strike, loadingScreen);
					break;
			}
			
			// Unloading runs after every mission branch, so the additive flight scene never
			// outlives the mission.
			await SceneManager.UnloadSceneAsync(scene);
			TinyCursor.LockState = CursorLockMode.None;
			return results;
		}

		/// <summary>
		/// Returns the loaded scene together with the FlightGame singleton. The caller needs the
		/// scene to unload it later.
		/// </summary>
		private async UniTask<(Scene scene, FlightGame flight)> StartFlight(TimeOfDay timeOfDay, Falcon.UI.LoadingScreen loadingScreen)
		{
			AsyncOperation flightGameScene = SceneManager.LoadSceneAsync(GameScenes.G2FlightGame, LoadSceneMode.Additive);
			float loadProgress = 0;

			// Both conditions must hold before the loop exits. The real load must be done, and
			// loadProgress, which grows by twice the frame time, must reach 1. This keeps the
			// loading screen up for at least about half a second even when the load is instant.
			while (!flightGameScene.isDone || loadProgress < 1)
			{
				loadProgress += Time.deltaTime * 2;
				loadingScreen.SetProgress(flightGameScene.progress, "FLIGHT");
				// Destroying this object cancels the wait, which abandons the load loop.
				await UniTask.WaitForEndOfFrame(cancellationToken: this.GetCancellationTokenOnDestroy());
			}
			
			// The operation's own progress may stop short of 1, so the bar is forced to full once
			// loading ends.
			loadingScreen.SetProgress(1, "FLIGHT");

			Scene scene = SceneManager.GetSceneByName(GameScenes.G2FlightGame);
			// FlightGame.Instance is read only after the scene has finished loading.
			FlightGame flight = FlightGame.Instance;
			// Making the flight scene active means objects created afterwards are placed in it by
			// default.
			SceneManager.SetActiveScene(scene);
			Environment.Instance.SetTimeOfDayPreset(timeOfDay);
			return (scene, flight);
		}
	}

	/// <summary>
	/// Parameters configured by the user to start a quick mission.
	/// This is serialized/deserialized from JSON to easily save/carry the
	///	last configuration between sessions.
	/// </summary>
	public class QuickMissionParams
	{
		/// <summary>
		/// Each section starts as a fresh instance, so no field is null even when it is absent from
		/// saved JSON.
		/// </summary>
		public QuickMissionOptions Options = new();
		public PlayerSpawnParams Player = new();
		public FreeFlightOptions FreeFlight = new();
		public DogfightOptions Dogfight = new();
		public StrikeOptions Strike = new();

		/// <summary>
		/// Stores whether the params were cancelled or not.
		/// </summary>
		public bool IsMissionRequested;

		/// <summary>
		/// Local accessor to describe whether the QuickMissionParams were cancelled or not.
		/// </summary>
		public bool IsMissionCancelled => !IsMissionRequested;
	}

	/// <summary>
	/// Options and overall settings for a quick mission
	/// </summary>
	public class QuickMissionOptions
	{
		public QuickMissionType Mission;
		public string MapName = "";
		public TimeOfDay TimeOfDay = TimeOfDay.Morning;
	}

	/// <summary>
	/// Allied/Red force params for a Quick Mission
	/// </summary>
	public class QuickMissionWing
	{
		public PilotSkill Skill;
		public int Count = 0;
		public string UnitName = "F5E";
		public string LoadoutName = "Clean";
		/// <summary>
		/// The copy constructor copies this field as a plain assignment.
		/// </summary>
		public Loadout CustomLoadout = new();

		public QuickMissionWing(string unitName)
		{
			UnitName = unitName;
		}
		
		public QuickMissionWing(string unitName, int count)
		{
			UnitName = unitName;
			Count = count;
		}
		/// <summary>
		/// Copies every field of another wing, so a dialog can edit the copy and leave the original
		/// untouched until the edit is confirmed.
		/// </summary>
		public QuickMissionWing(QuickMissionWing other)
		{
			UnitName = other.UnitName;
			Skill = other.Skill;
			LoadoutName = other.LoadoutName;
			CustomLoadout = other.CustomLoadout;
			Count = other.Count;
		}
	}

	/// <summary>
	/// Options for starting a free flight quick mission.
	/// </summary>
	public class FreeFlightOptions
	{
		public StartLocation StartLocation;
		public string Airfield = "";
	}

	/// <summary>
	/// Options for starting a dogfight quick mission.
	/// </summary>
	public class DogfightOptions
	{
		public DogfightSituation Situation;

		/// <summary>
		/// Feet is the stored unit. The metre view below is JsonIgnore'd, so only feet reach the
		/// saved JSON.
		/// </summary>
		public float AltitudeFeet = 5000;
		
		[Newtonsoft.Json.JsonIgnore] 
		public float AltitudeMeters
		{
			get => AltitudeFeet * Units.FeetToMeters;
			set => AltitudeFeet = value * Units.MetersToFeet;
		}
		
		public DogfightLoadouts Loadout = DogfightLoadouts.Dogfight;
		/// <summary>
		/// Despite the name, this is converted with nautical-mile constants, so the default of 5
		/// means five nautical miles. The kilometre and metre properties are derived views that are
		/// not serialized.
		/// </summary>
		public float SeparationMiles = 5;

		[Newtonsoft.Json.JsonIgnore] public float SeparationKilometers
		{
			get => SeparationMiles * Units.NauticalMilesToKilometers;
			set => SeparationMiles = value * Units.KilometersToNauticalMiles;
		}

		[Newtonsoft.Json.JsonIgnore] public float SeparationMeters
		{
			get => SeparationMiles * Units.NauticalMilesToMeters;
			set => SeparationMiles = value * Units.MetersToNauticalMiles;
		}

		/// <summary>
		/// There are four allied and four enemy slots. Only the first slot on each side has
		/// aircraft by default (4 each), and the others start at zero.
		/// </summary>
		public QuickMissionWing AlliedWing1 = new("F5E", 4);
		public QuickMissionWing AlliedWing2 = new("F5E", 0);
		public QuickMissionWing AlliedWing3 = new("F5E", 0);
		public QuickMissionWing AlliedWing4 = new("F5E", 0);
		public QuickMissionWing EnemyWing1 = new("Mig21bis", 4);
		public QuickMissionWing EnemyWing2 = new("Mig21bis", 0);
		public QuickMissionWing EnemyWing3 = new("Mig21bis", 0);
		public QuickMissionWing EnemyWing4 = new("Mig21bis", 0);
	}

	/// <summary>
	/// Options for starting a strike quick mission.
	/// Allocates formations for each side and configures targets and spawn distance.
	/// </summary>
	public class StrikeOptions
	{
		public JFaction Blufor;
		public JFaction Redfor;
		public StrikeData Target = new()
		{
			DisplayName = "",
			Name = ""
		};
		public float StartDistanceMiles = 5;
		/// <summary>
		/// Three empty formation names per side by default.
		/// </summary>
		public string[] FriendlyFormations = { "", "", "" };
		public string[] EnemyFormations = { "", "", "" };
		public QuickMissionWing AlliedWing1 = new("F5E", 2);
		public QuickMissionWing AlliedWing2 = new("F5E", 0);
		public QuickMissionWing EnemyWing1 = new("Mig21bis", 2);
		public QuickMissionWing EnemyWing2 = new("Mig21bis", 0);
	}
}
