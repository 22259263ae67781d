/*
 * Holds the game's settings as static objects, one per category, and moves them between memory,
 * JSON files and the running engine. Each category's Load method replaces its static field with a
 * newly deserialized object, and its Save method serializes the current object. Both go through
 * LoadSettingsFileAuto and SaveSettingsFileAuto, which choose SteamStuff cloud storage or the
 * local file path. The Apply methods push whatever values are current into Unity quality settings,
 * audio levels and camera listeners. Before any load, those values are the field initializers'
 * defaults.
 */
using Falcon.Audio;
using Falcon.Constants;
using Newtonsoft.Json;
using System;
using System.IO;

using UnityEngine;

namespace Falcon.Game2
{
	public static class GameSettings
	{
		/// <summary>
		/// Each of these fields is replaced wholesale by its Load method, so code that keeps a
		/// reference to the old object will not see reloaded values.
		/// </summary>
		public static PlayerSettings Player = new PlayerSettings();

		public static string SelectedProfile = "Default";

		public static GameplaySettings Gameplay = new GameplaySettings();

		public static AudioSettings Audio = new AudioSettings();

		public static SystemSettings System = new SystemSettings();

		public static ControlSettings Controls = new ControlSettings();

		public static OneTimeSettingsLocal OneTime = new OneTimeSettingsLocal();

		public static CameraSettings Camera = new CameraSettings();

		/// <summary>
		/// Raised by SaveGameplaySettings after the write. It is raised even when the write fails,
		/// because save errors are only logged.
		/// </summary>
		public static Action OnGameplaySettingsChanged;

		/// <summary>
		/// Raised only through ApplyCameraSettings; loading or saving camera settings does not
		/// raise it.
		/// </summary>
		public static Action OnCameraSettingsChanged;

		// Called immediately at game startup
		public static void ApplyStartupSettings()
		{
			// Reads the current static objects without loading them, so LoadAllSettings has to run
			// first for saved values to take effect.
			ApplyGraphicsSettings();
			ApplyAudioSettings();
			ApplyCameraSettings();
		}

		public static void LoadAllSettings()
		{
			LoadAudioSettings();
			LoadSystemSettings();
			LoadGameplaySettings();
			LoadControlSettings();
			LoadOneTimeSettings();
			LoadCameraSettings();
		}

		public static void SaveAllSettings()
		{
			SaveAudioSettings();
			SaveSystemSettings();
			SaveGameplaySettings();
			SaveControlSettings();
			SaveOneTimeSettings();
			SaveCameraSettings();
		}

		public static void SaveControlSettings()
		{
			// Controls, System and OneTime pass true for bypassSteam, so they are always read and
			// written at the local path, even when SteamStuff is initialized.
			SaveSettingsFileAuto(Directories.SettingsControlsFileName, Directories.SettingsControlsFilePath, Controls, true);
		}

		public static void LoadControlSettings()
		{
			Controls = LoadSettingsFileAuto<ControlSettings>(Directories.SettingsControlsFileName, Directories.SettingsControlsFilePath, true);
		}

		public static void SaveAudioSettings()
		{
			SaveSettingsFileAuto(Directories.SettingsAudioFileName, Directories.SettingsAudioFilePath, Audio, false);
		}

		public static void LoadAudioSettings()
		{
			Audio = LoadSettingsFileAuto<AudioSettings>(Directories.SettingsAudioFileName, Directories.SettingsAudioFilePath, false);
		}

		public static void ApplyAudioSettings()
		{
			AudioLevels.Master.Volume = Audio.MasterVolume;
			// The casts make the comparison use Unity's object equality, which also treats a
			// destroyed CockpitAudioFiltering as null and skips the update.
			if ((UnityEngine.Object)SingletonMonobehaviour<CockpitAudioFiltering>.Instance != (UnityEngine.Object)null)
			{
				SingletonMonobehaviour<CockpitAudioFiltering>.Instance.UpdateFMODValue();
			}
			AudioLevels.Explosions.Volume = Audio.Explosions;
			AudioLevels.JetEngines.Volume = Audio.JetEngines;
			AudioLevels.SoundEffects.Volume = Audio.SoundEffects;
			AudioLevels.VehicleEngines.Volume = Audio.VehicleEngines;
			AudioLevels.Weapons.Volume = Audio.Weapons;
		}

		public static void ApplyCameraSettings()
		{
			OnCameraSettingsChanged?.Invoke();
		}

		public static void SaveSystemSettings()
		{
			SaveSettingsFileAuto(Directories.SettingsSystemFileName, Directories.SettingsSystemFilePath, System, true);
		}

		public static void ApplyGraphicsSettings()
		{
			// The AntiAliasing value is used directly as the quality level index.
			UnityEngine.QualitySettings.SetQualityLevel(System.AntiAliasing);
			// A vSyncCount of 1 waits for every vertical blank; 0 turns syncing off.
			UnityEngine.QualitySettings.vSyncCount = (System.VSync ? 1 : 0);
		}

		public static void LoadSystemSettings()
		{
			System = LoadSettingsFileAuto<SystemSettings>(Directories.SettingsSystemFileName, Directories.SettingsSystemFilePath, true);
		}

		public static void LoadGameplaySettings()
		{
			Gameplay = LoadSettingsFileAuto<GameplaySettings>(Directories.SettingsGameplayFileName, Directories.SettingsGameplayFilePath, false);
		}

		public static void SaveGameplaySettings()
		{
			SaveSettingsFileAuto(Directories.SettingsGameplayFileName, Directories.SettingsGameplayFilePath, Gameplay, false);
			OnGameplaySettingsChanged?.Invoke();
		}

		public static void LoadCameraSettings()
		{
			Camera = LoadSettingsFileAuto<CameraSettings>(Directories.SettingsCameraFileName, Directories.SettingsCameraFilePath, false);
		}

		public static void SaveCameraSettings()
		{
			SaveSettingsFileAuto(Directories.SettingsCameraFileName, Directories.SettingsCameraFilePath, Camera, false);
		}

		public static void SaveOneTimeSettings()
		{
			SaveSettingsFileAuto(Directories.SettingsOneTimeFileName, Directories.SettingsOneTimeFilePath, OneTime, true);
		}

		public static void LoadOneTimeSettings()
		{
			OneTime = LoadSettingsFileAuto<OneTimeSettingsLocal>(Directories.SettingsOneTimeFileName, Directories.SettingsOneTimeFilePath, true);
		}

		/// <summary>
		/// Loads a settings file automatically by checking if SteamStuff is initialized.
		/// If true and Steam is not bypassed, it will load from the Steam Cloud. Otherwise it will load from the local save directory instead.
		/// </summary>
		private static T LoadSettingsFileAuto<T>(string steamFilePath, string localFilePath, bool bypassSteam) where T : new()
		{
			// If Steam integration is enabled, save/load files from cloud
			if (SteamStuff.IsInitialized && !bypassSteam)
			{
				// On the cloud path, a file that cannot be fetched yields a new default object,
				// and nothing is written back, unlike the local path.
				if (SteamStuff.GetFileFromCloud(steamFilePath, out var jsonfile))
				{
					return JsonConvert.DeserializeObject<T>(jsonfile);
				}

				// If couldn't load file, create a new one with a default SaveData
				return new T();
			}
			// If Steam isn't enabled, store files locally
			else
			{
				if (File.Exists(localFilePath))
				{
					try
					{
						UnityEngine.Debug.Log(string.Concat("Loading \"", localFilePath, "\" from local storage..."));
						string text = File.ReadAllText(localFilePath);
						UnityEngine.Debug.Log("Finished!");

						var loadedSave = JsonConvert.DeserializeObject<T>(text);
						// DeserializeObject returns null for input such as an empty file or the
						// literal null, so a default object is substituted.
						if (loadedSave == null)
							loadedSave = new T();

						return loadedSave;
					}
					catch (Exception ex)
					{
						// Read or parse errors are logged and a default object is returned. The
						// bad file stays on disk until the next save overwrites it.
						UnityEngine.Debug.LogError(ex);
						return new T();
					}
				}
				else
				{
					UnityEngine.Debug.Log("Could not find \"" + localFilePath + "\" in local storage. Creating new default file!");

					var newSave = new T();
					// Writes the defaults straight away so the file exists on the next start. This
					// branch is reached only when the cloud path was not taken, so the same
					// bypassSteam value sends this write to the local path as well.
					SaveSettingsFileAuto(steamFilePath, localFilePath, newSave, bypassSteam);
					return newSave;
				}
			}
		}

		/// <summary>
		/// Saves a settings file automatically by checking if SteamStuff is initialized.
		/// If true and Steam is not bypassed, it will save to the Steam Cloud. Otherwise it will save to the local save directory instead.
		/// </summary>
		private static void SaveSettingsFileAuto<T>(string steamFilePath, string localFilePath, T settings, bool bypassSteam)
		{
			// Serialization happens outside the try block, so a serializer exception reaches the
			// caller on either path.
			string jsonData = JsonConvert.SerializeObject(settings);

			// If Steam integration is enabled, save/load files from cloud
			if (SteamStuff.IsInitialized && !bypassSteam)
			{
				SteamStuff.SaveFileToCloud(steamFilePath, jsonData);
			}
			// If Steam isn't enabled, store files locally
			else
			{
				try
				{
					// Creates any missing parent folders first, because WriteAllText throws if the
					// folder does not exist.
					Directory.CreateDirectory(Path.GetDirectoryName(localFilePath));

					UnityEngine.Debug.Log(string.Concat("Saving \"", localFilePath, "\" to local storage..."));
					File.WriteAllText(localFilePath, jsonData);
					UnityEngine.Debug.Log("Finished!");
				}
				catch (Exception ex)
				{
					// Write failures are only logged, so callers get no signal that the save
					// failed.
					UnityEngine.Debug.LogError(ex);
				}
			}
		}
	}
}
