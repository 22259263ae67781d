/*
 * Binds the controls widgets to GameSettings.Controls in both directions. Start subscribes every
 * widget's change event, fills the selectors with enum options, and then copies the current
 * settings into the widgets using non-notifying setters, so the sync does not echo back into the
 * settings. Slider handlers round the raw value, write the rounded value back to the slider
 * silently and store it. Each sensitivity slider serves two stored values, chosen by the current
 * horizontal or vertical mode, so a mode change re-syncs every widget. ResetToDefaults replaces
 * the whole Controls object and then re-syncs.
 */
using Cysharp.Threading.Tasks;
using Falcon.Game2;
using Shapes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Settings = Falcon.Game2.Settings;

namespace Falcon.UI
{
	/// <summary>
	/// Page for controls related settings options.
	/// </summary>
	public class SettingsPageControls : MonoBehaviour, ISettingsPage
	{
		[Header("Bindings")]
		[SerializeField] private Button BindingsButton = null;
		[SerializeField] private BindingsHandler BindingScreenPrefab = null;

		[SerializeField] private Slider StickCurveSlider = null;
		[SerializeField] private Slider RudderCurveSlider = null;
		[SerializeField] private SettingsSelector AutoGearFlapsSelector = null;
		[SerializeField] private SettingsSelector ThrottleShortcutSelector = null;
		[SerializeField] private Slider ThrottleSpeedSlider = null;

		[Header("Mouse Virtual Joystick")]
		[SerializeField] private SettingsSelector MouseFlightSelector = null;
		[SerializeField] private Slider MouseCurveSlider = null;
		[SerializeField] private SettingsSelector InvertMouseSelector = null;
		[SerializeField] private SettingsSelector MousePitchHoldSelector = null;
		[SerializeField] private Slider HorizontalSensitivitySlider = null;
		[SerializeField] private Slider VerticalSensitivitySlider = null;
		[SerializeField] private SettingsSelector HorizontalAxisSelector = null;
		[SerializeField] private SettingsSelector HorizontalModeSelector = null;
		[SerializeField] private SettingsSelector VerticalModeSelector = null;

		private void Start()
		{
			// Opens the separate bindings screen rather than editing a value on this page.
			BindingsButton.onClick.AddListener(OpenBindingsScreen);

			// Assing all the change callbacks
			StickCurveSlider.onValueChanged.AddListener(OnStickCurveChanged);
			RudderCurveSlider.onValueChanged.AddListener(OnRudderCurveChanged);
			MouseCurveSlider.onValueChanged.AddListener(OnMouseCurveChanged);
			HorizontalSensitivitySlider.onValueChanged.AddListener(OnHorizontalSensitivitySliderChanged);
			VerticalSensitivitySlider.onValueChanged.AddListener(OnVerticalSensitivitySliderChanged);
			ThrottleSpeedSlider.onValueChanged.AddListener(OnThrottleSpeedChanged);

			MouseFlightSelector.OnValueChanged += OnMouseFlightChanged;
			InvertMouseSelector.OnValueChanged += OnInvertMouseChanged;
			MousePitchHoldSelector.OnValueChanged += OnMousePitchHoldChanged;
			HorizontalAxisSelector.OnValueChanged += OnHorizontalAxisChanged;
			HorizontalModeSelector.OnValueChanged += OnHorizontalModeChanged;
			VerticalModeSelector.OnValueChanged += OnVerticalModeChanged;
			AutoGearFlapsSelector.OnValueChanged += OnAutoGearFlapsChanged;
			ThrottleShortcutSelector.OnValueChanged += OnThrottleShortcutChanged;

			// Set the selectable options
			AutoGearFlapsSelector.SetSelectableValues<Settings.AutoGearFlapsMode>();
			ThrottleShortcutSelector.SetSelectableValues<Settings.ThrottleShortcutMode>();
			MouseFlightSelector.SetSelectableValues<Settings.MouseControlMode>();
			HorizontalAxisSelector.SetSelectableValues<Settings.MouseHorizontalAxis>();
			HorizontalModeSelector.SetSelectableValues<Settings.MouseHorizontalMode>();
			VerticalModeSelector.SetSelectableValues<Settings.MouseVerticalMode>();

			// Sync setting values
			SyncVisualsWithSettings();
		}

		/// <summary>
		/// Detaches the selector handlers that Start attached.
		/// </summary>
		private void OnDestroy()
		{
			MouseFlightSelector.OnValueChanged -= OnMouseFlightChanged;
			InvertMouseSelector.OnValueChanged -= OnInvertMouseChanged;
			MousePitchHoldSelector.OnValueChanged -= OnMousePitchHoldChanged;
			HorizontalAxisSelector.OnValueChanged -= OnHorizontalAxisChanged;
			HorizontalModeSelector.OnValueChanged -= OnHorizontalModeChanged;
			VerticalModeSelector.OnValueChanged -= OnVerticalModeChanged;
			AutoGearFlapsSelector.OnValueChanged -= OnAutoGearFlapsChanged;
			ThrottleShortcutSelector.OnValueChanged -= OnThrottleShortcutChanged;
		}

		/// <summary>
		/// Every setter here passes false or uses SetValueWithoutNotify, so no change handler fires
		/// and nothing is written back to the settings during a sync.
		/// </summary>
		private void SyncVisualsWithSettings()
		{
			StickCurveSlider.SetValueWithoutNotify(GameSettings.Controls.StickCurve);
			RudderCurveSlider.SetValueWithoutNotify(GameSettings.Controls.RudderCurve);
			AutoGearFlapsSelector.SetValueByEnum(GameSettings.Controls.AutoGearFlapsMode, false);
			ThrottleShortcutSelector.SetValueByEnum(GameSettings.Controls.ThrottleShortcutMode, false);
			ThrottleSpeedSlider.SetValueWithoutNotify(GameSettings.Controls.ThrottleSpeed);

			MouseFlightSelector.SetValueByEnum(GameSettings.Controls.MouseControlMode, false);
			MouseCurveSlider.SetValueWithoutNotify(GameSettings.Controls.MouseCurve);
			InvertMouseSelector.SetValueByBool(GameSettings.Controls.InvertMouse, false);
			MousePitchHoldSelector.SetValueByBool(GameSettings.Controls.MousePitchFreeLookHold, false);

			// Update slider based on the axis the user wants to use
			if (GameSettings.Controls.HorizontalMode == Settings.MouseHorizontalMode.Momentary)
				HorizontalSensitivitySlider.SetValueWithoutNotify(GameSettings.Controls.HorizontalSensitivity);
			else
				HorizontalSensitivitySlider.SetValueWithoutNotify(GameSettings.Controls.HorizontalSensitivityCont);

			// Update slider based on the axis the user wants to use
			if (GameSettings.Controls.VerticalMode == Settings.MouseVerticalMode.Momentary)
				VerticalSensitivitySlider.SetValueWithoutNotify(GameSettings.Controls.VerticalSensitivity);
			else
				VerticalSensitivitySlider.SetValueWithoutNotify(GameSettings.Controls.VerticalSensitivityCont);

			// These selectors are updated after the sensitivity sliders; no handlers fire, so the
			// order has no side effects.
			HorizontalAxisSelector.SetValueByEnum(GameSettings.Controls.HorizontalAxis, false);
			HorizontalModeSelector.SetValueByEnum(GameSettings.Controls.HorizontalMode, false);
			VerticalModeSelector.SetValueByEnum(GameSettings.Controls.VerticalMode, false);
		}

		public void ResetToDefaults()
		{
			// A fresh default ControlSettings replaces the old object; the handlers read
			// GameSettings.Controls on every call, so they pick up the new instance.
			GameSettings.Controls = new ControlSettings();
			SyncVisualsWithSettings();
		}

		#region Callbacks
		private void OnMouseFlightChanged()
		{
			GameSettings.Controls.MouseControlMode = MouseFlightSelector.GetValueAsEnum<Settings.MouseControlMode>();
		}

		/// <summary>
		/// Rounding example: 0.37 times 20 is 7.4, which rounds to 7, and 7 divided by 20 gives a
		/// stored 0.35.
		/// </summary>
		private void OnStickCurveChanged(float value)
		{
			float rounded = Mathf.Round(value * 20) / 20f; // round to nearest 0.05
			// The silent write-back snaps the handle to the rounded value without calling this
			// handler again.
			StickCurveSlider.SetValueWithoutNotify(rounded);
			GameSettings.Controls.StickCurve = rounded;
		}

		private void OnRudderCurveChanged(float value)
		{
			float rounded = Mathf.Round(value * 20) / 20f; // round to nearest 0.05
			RudderCurveSlider.SetValueWithoutNotify(rounded);
			GameSettings.Controls.RudderCurve = rounded;
		}

		private void OnMouseCurveChanged(float value)
		{
			float rounded = Mathf.Round(value * 20) / 20f; // round to nearest 0.05
			MouseCurveSlider.SetValueWithoutNotify(rounded);
			GameSettings.Controls.MouseCurve = rounded;
		}

		private void OnAutoGearFlapsChanged()
		{
			GameSettings.Controls.AutoGearFlapsMode = AutoGearFlapsSelector.GetValueAsEnum<Settings.AutoGearFlapsMode>();
		}

		private void OnThrottleShortcutChanged()
		{
			GameSettings.Controls.ThrottleShortcutMode = ThrottleShortcutSelector.GetValueAsEnum<Settings.ThrottleShortcutMode>();
		}

		private void OnVerticalSensitivitySliderChanged(float value)
		{
			// Rounding example: 1.26 times 10 is 12.6, which rounds to 13, giving 1.3.
			float rounded = Mathf.Round(value * 10) / 10f; // round to nearest 0.1
			VerticalSensitivitySlider.SetValueWithoutNotify(rounded);

			// The target field follows the vertical mode; in Momentary mode the slider edits
			// VerticalSensitivity, otherwise VerticalSensitivityCont.
			if (GameSettings.Controls.VerticalMode == Settings.MouseVerticalMode.Momentary)
				GameSettings.Controls.VerticalSensitivity = rounded;
			else
				GameSettings.Controls.VerticalSensitivityCont = rounded;
		}

		private void OnHorizontalSensitivitySliderChanged(float value)
		{
			float rounded = Mathf.Round(value * 10) / 10f; // round to nearest 0.1
			HorizontalSensitivitySlider.SetValueWithoutNotify(rounded);

			// Same split as the vertical handler, keyed on the horizontal mode.
			if (GameSettings.Controls?.HorizontalMode == Settings.MouseHorizontalMode.Momentary)
				GameSettings.Controls.HorizontalSensitivity = rounded;
			else
				GameSettings.Controls.HorizontalSensitivityCont = rounded;
		}

		private void OnThrottleSpeedChanged(float value)
		{
			// Rounding example: 3.3 times 2 is 6.6, which rounds to 7, and 7 divided by 2 gives a
			// stored 3.5.
			float rounded = Mathf.Round(value * 2) / 2f; // round to nearest 0.5
			ThrottleSpeedSlider.SetValueWithoutNotify(rounded);
			GameSettings.Controls.ThrottleSpeed = rounded;
		}

		private void OnInvertMouseChanged()
		{
			GameSettings.Controls.InvertMouse = InvertMouseSelector.GetValueAsBool();
		}

		private void OnMousePitchHoldChanged()
		{
			GameSettings.Controls.MousePitchFreeLookHold = MousePitchHoldSelector.GetValueAsBool();
		}

		private void OnHorizontalAxisChanged()
		{
			GameSettings.Controls.HorizontalAxis = HorizontalAxisSelector.GetValueAsEnum<Settings.MouseHorizontalAxis>();
		}

		private void OnHorizontalModeChanged()
		{
			// The re-sync reloads the horizontal slider from the other stored field; for example,
			// leaving Momentary makes the slider show HorizontalSensitivityCont.
			GameSettings.Controls.HorizontalMode = HorizontalModeSelector.GetValueAsEnum<Settings.MouseHorizontalMode>();
			SyncVisualsWithSettings();
		}

		private void OnVerticalModeChanged()
		{
			// The same re-sync applies to the vertical slider when the vertical mode changes.
			GameSettings.Controls.VerticalMode = VerticalModeSelector.GetValueAsEnum<Settings.MouseVerticalMode>();
			SyncVisualsWithSettings();
		}

		private void OpenBindingsScreen()
		{
			// The prefab is instantiated without a parent, and its async run is not awaited, so
			// this handler returns at once while the bindings screen runs on its own.
			Instantiate(BindingScreenPrefab).RunBindingsScreen().Forget();
		}
		#endregion
	}
}
