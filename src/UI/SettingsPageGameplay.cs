/*
 * Binds the realism and HUD widgets to GameSettings.Gameplay. Start fills each selector with enum
 * options, attaches the change handlers and then copies the current settings into the widgets
 * without notification. Each selector handler copies the chosen enum into its matching field. The
 * HUD scale slider works in percent while the stored setting is a fraction. ResetToDefaults swaps
 * in a fresh GameplaySettings and re-syncs.
 */
using Falcon.Game2;
using UnityEngine;
using UnityEngine.UI;
using Settings = Falcon.Game2.Settings;

namespace Falcon.UI
{
	/// <summary>
	/// Page for gameplay related settings options.
	/// </summary>
	public class SettingsPageGameplay : MonoBehaviour, ISettingsPage
	{
		[Header("Realism")]
		[SerializeField] private SettingsSelector DamageSelector = null;
		[SerializeField] private SettingsSelector FuelConsumptionSelector = null;
		[SerializeField] private SettingsSelector GunAmmoSelector = null;
		[SerializeField] private SettingsSelector StoresWeightSelector = null;
		[SerializeField] private SettingsSelector GForcesPilotSelector = null;

		[Header("HUD")]
		[SerializeField] private SettingsSelector HudStyleSelector = null;
		[SerializeField] private Slider HudScaleSlider = null;

		/// <summary>
		/// The options are set before the handlers and the sync, because the sync selects values by
		/// enum.
		/// </summary>
		private void Start()
		{
			// Initialize the options
			DamageSelector.SetSelectableValues<Settings.PlayerDamage>();
			FuelConsumptionSelector.SetSelectableValues<Settings.Fuel>();
			GunAmmoSelector.SetSelectableValues<Settings.GunAmmo>();
			StoresWeightSelector.SetSelectableValues<Settings.StoresWeight>();
			GForcesPilotSelector.SetSelectableValues<Settings.GForcesPilot>();
			HudStyleSelector.SetSelectableValues<Settings.HudStyle>();

			// Register the callbacks
			DamageSelector.OnValueChanged += SetDamage;
			FuelConsumptionSelector.OnValueChanged += SetFuel;
			GunAmmoSelector.OnValueChanged += SetGunAmmo;
			StoresWeightSelector.OnValueChanged += SetStoresWeight;
			GForcesPilotSelector.OnValueChanged += SetGForcesOnPilot;

			HudStyleSelector.OnValueChanged += SetHudStyle;
			HudScaleSlider.onValueChanged.AddListener(SetHudScale);

			// Sync the settings
			SyncVisualsToSettings();
		}

		/// <summary>
		/// Detaches the realism selector handlers that Start attached.
		/// </summary>
		private void OnDestroy()
		{
			DamageSelector.OnValueChanged -= SetDamage;
			FuelConsumptionSelector.OnValueChanged -= SetFuel;
			GunAmmoSelector.OnValueChanged -= SetGunAmmo;
			StoresWeightSelector.OnValueChanged -= SetStoresWeight;
			GForcesPilotSelector.OnValueChanged -= SetGForcesOnPilot;
		}

		public void ResetToDefaults()
		{
			// The whole Gameplay object is replaced with defaults, then the widgets are refreshed
			// silently.
			GameSettings.Gameplay = new GameplaySettings();
			SyncVisualsToSettings();
		}

		#region Change Callbacks
		private void SetDamage()
		{
			GameSettings.Gameplay.Damage2 = DamageSelector.GetValueAsEnum<Settings.PlayerDamage>();
		}

		private void SetFuel()
		{
			GameSettings.Gameplay.Fuel2 = FuelConsumptionSelector.GetValueAsEnum<Settings.Fuel>();
		}

		private void SetGunAmmo()
		{
			GameSettings.Gameplay.GunAmmo2 = GunAmmoSelector.GetValueAsEnum<Settings.GunAmmo>();
		}

		private void SetStoresWeight()
		{
			GameSettings.Gameplay.StoresWeight2 = StoresWeightSelector.GetValueAsEnum<Settings.StoresWeight>();
		}

		private void SetGForcesOnPilot()
		{
			GameSettings.Gameplay.GForcesPilot2 = GForcesPilotSelector.GetValueAsEnum<Settings.GForcesPilot>();
		}

		private void SetHudStyle()
		{
			GameSettings.Gameplay.HudStyle = HudStyleSelector.GetValueAsEnum<Settings.HudStyle>();
		}

		private void SetHudScale(float scale)
		{
			// The slider value is snapped in steps of 5 and kept as whole percent; the setting
			// stores it divided by 100, so a snapped 85 is stored as 0.85 and the slider is set
			// back to 85 without notification.
			int newScale = Utilities.Maths.SnapInIncrements(scale, 5);
			GameSettings.Gameplay.HudScale = newScale / 100f;
			HudScaleSlider.SetValueWithoutNotify(newScale);
		}

		/// <summary>
		/// Every setter passes false or uses SetValueWithoutNotify, so no handler runs and the
		/// settings are not rewritten during a sync.
		/// </summary>
		private void SyncVisualsToSettings()
		{
			DamageSelector.SetValueByEnum(GameSettings.Gameplay.Damage2, false);
			FuelConsumptionSelector.SetValueByEnum(GameSettings.Gameplay.Fuel2, false);
			GunAmmoSelector.SetValueByEnum(GameSettings.Gameplay.GunAmmo2, false);
			StoresWeightSelector.SetValueByEnum(GameSettings.Gameplay.StoresWeight2, false);
			GForcesPilotSelector.SetValueByEnum(GameSettings.Gameplay.GForcesPilot2, false);
			HudStyleSelector.SetValueByEnum(GameSettings.Gameplay.HudStyle, false);
			// This converts the stored fraction back to percent, the inverse of SetHudScale; for
			// example, 0.85 shows as 85.
			HudScaleSlider.SetValueWithoutNotify(GameSettings.Gameplay.HudScale * 100f);
		}
		#endregion
	}
}
