/*
 * Binds audio sliders to the shared Game2.GameSettings.Audio values, which are stored as fractions
 * while the sliders show them times 100. Start hooks each slider's change event to its setter,
 * then fills the sliders without firing those events. Each setter divides by 100, writes its field
 * and calls ApplyAudioSettings. ResetToDefaults swaps in a new settings object and refills the
 * sliders.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Falcon.UI {
	public class SettingsPageAudio : MonoBehaviour, ISettingsPage
	{
		[SerializeField] private Slider master;
		[SerializeField] private Slider cockpitFiltering;
		[SerializeField, Header("External")] private Slider explosions;
		[SerializeField] private Slider jetEngines;
		[SerializeField] private Slider vehicleEngines;
		[SerializeField] private Slider soundEffects;
		[SerializeField] private Slider weapons;
		void Start()
		{
			master.onValueChanged.AddListener(SetMaster);
			cockpitFiltering.onValueChanged.AddListener(SetCockpitFiltering);
			explosions.onValueChanged.AddListener(SetExplosions);
			jetEngines.onValueChanged.AddListener(SetJetEngines);
			vehicleEngines.onValueChanged.AddListener(SetVehicleEngines);
			soundEffects.onValueChanged.AddListener(SetSoundEffects);
			weapons.onValueChanged.AddListener(SetWeapons);
			// The listeners are already attached here, but SetValueWithoutNotify keeps the sync
			// from calling them.
			SyncVisualsWithSettings();
		}
		private void SyncVisualsWithSettings()
		{
			// For example, a stored 0.75 shows as 75 on the slider.
			master.SetValueWithoutNotify(Game2.GameSettings.Audio.MasterVolume * 100);
			cockpitFiltering.SetValueWithoutNotify(Game2.GameSettings.Audio.CockpitFiltering * 100);
			explosions.SetValueWithoutNotify(Game2.GameSettings.Audio.Explosions * 100);
			jetEngines.SetValueWithoutNotify(Game2.GameSettings.Audio.JetEngines * 100);
			vehicleEngines.SetValueWithoutNotify(Game2.GameSettings.Audio.VehicleEngines * 100);
			soundEffects.SetValueWithoutNotify(Game2.GameSettings.Audio.SoundEffects * 100);
			weapons.SetValueWithoutNotify(Game2.GameSettings.Audio.Weapons * 100);
		}
		public void ResetToDefaults()
		{
			// Only the sliders are refreshed after this, and ApplyAudioSettings is not called
			// here.
			Game2.GameSettings.Audio = new();
			SyncVisualsWithSettings();
		}
		public void SetMaster(float level)
		{
			// For example, a slider value of 50 is stored as 0.5.
			Game2.GameSettings.Audio.MasterVolume = level / 100;
			Game2.GameSettings.ApplyAudioSettings();
		}
		public void SetCockpitFiltering(float level)
		{
			Game2.GameSettings.Audio.CockpitFiltering = level / 100;
			Game2.GameSettings.ApplyAudioSettings();
		}
		public void SetExplosions(float level)
		{
			Game2.GameSettings.Audio.Explosions = level / 100;
			Game2.GameSettings.ApplyAudioSettings();
		}
		public void SetJetEngines(float level)
		{
			Game2.GameSettings.Audio.JetEngines = level / 100;
			Game2.GameSettings.ApplyAudioSettings();
		}
		public void SetVehicleEngines(float level)
		{
			Game2.GameSettings.Audio.VehicleEngines = level / 100;
			Game2.GameSettings.ApplyAudioSettings();
		}
		public void SetSoundEffects(float level)
		{
			Game2.GameSettings.Audio.SoundEffects = level / 100;
			Game2.GameSettings.ApplyAudioSettings();
		}
		public void SetWeapons(float level)
		{
			Game2.GameSettings.Audio.Weapons = level / 100;
			Game2.GameSettings.ApplyAudioSettings();
		}
	}
}
