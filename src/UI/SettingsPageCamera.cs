/*
 * Binds camera sliders and selectors to the shared GameSettings.Camera values. Field-of-view
 * settings are stored as vertical angles but shown as horizontal angles for the current screen
 * aspect. ToHorizontal and ToVertical convert between the two, and Update re-syncs every control
 * when the aspect ratio changes. Start fills the controls once, and OnEnable subscribes the change
 * handlers. The slider handlers snap the raw value, write it back to the slider and store it. Only
 * the two default-FOV setters, the mouse-look mode setter and ResetToDefaults call
 * ApplyCameraSettings; the rest just write the field.
 */
using Falcon.Game2;
using Falcon.Game2.Cameras;
using Falcon.Game2.Settings;
using Falcon.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace Falcon.UI {
	public class SettingsPageCamera : MonoBehaviour, ISettingsPage
	{
		[SerializeField] private Slider CameraShakeSlider;
		[SerializeField] private Slider CockpitFOVSlider;
		[SerializeField] private Slider ExternalFOVSlider;
		[SerializeField] private Slider LookSpeedSlider;
		[SerializeField] private Slider MouseSensSlider;
		[SerializeField] private Slider QuickZoomFOVSlider;
		[SerializeField] private Slider SmoothingSlider;

		[SerializeField] private SettingsSelector CockpitAutoCenterSelector;
		[SerializeField] private SettingsSelector ChaseAutoCenterSelector;
		[SerializeField] private SettingsSelector MouseLookModeSelector;
		[SerializeField] private SettingsSelector QuickZoomModeSelector;
		[SerializeField] private SettingsSelector SmoothingSelector;
		[SerializeField] private SettingsSelector InvertCockpitYSelector;
		[SerializeField] private SettingsSelector InvertExternalYSelector;
		[SerializeField] private SettingsSelector BlockInputFreeCamSelector;
		[SerializeField] private SettingsSelector ChaseCamRollSelector;

		/// <summary>
		/// This starts at 16:9, so on a 16:9 screen the first Update does not re-sync. Start has
		/// already filled the controls.
		/// </summary>
		private float lastAspectRatio = 16f/9f;

		private void Start()
		{
			SyncVisualsWithSettings();
		}

		private void OnEnable()
		{
			CameraShakeSlider.onValueChanged.AddListener(SetCameraShake);
			CockpitFOVSlider.onValueChanged.AddListener(SetCockpitFOV);
			ExternalFOVSlider.onValueChanged.AddListener(SetExternalFOV);
			LookSpeedSlider.onValueChanged.AddListener(SetLookSpeed);
			MouseSensSlider.onValueChanged.AddListener(SetMouseSensitivity);
			QuickZoomFOVSlider.onValueChanged.AddListener(SetQuickZoomFOV);
			SmoothingSlider.onValueChanged.AddListener(SetSmoothingSpeed);

			CockpitAutoCenterSelector.OnValueChanged += SetAutoCenterCockpit;
			ChaseAutoCenterSelector.OnValueChanged += SetAutoCenterChase;
			MouseLookModeSelector.OnValueChanged += SetMouseLookMode;
			QuickZoomModeSelector.OnValueChanged += SetQuickZoomMode;
			SmoothingSelector.OnValueChanged += SetSmoothingEnabled;
			InvertCockpitYSelector.OnValueChanged += SetCockpitInvertY;
			InvertExternalYSelector.OnValueChanged += SetExternalInvertY;
			BlockInputFreeCamSelector.OnValueChanged += SetBlockInputFreeCam;
			ChaseCamRollSelector.OnValueChanged += SetChaseCameraRoll;
		}

		private void OnDisable()
		{
			CockpitAutoCenterSelector.OnValueChanged -= SetAutoCenterCockpit;
			ChaseAutoCenterSelector.OnValueChanged -= SetAutoCenterChase;
			MouseLookModeSelector.OnValueChanged -= SetMouseLookMode;
			QuickZoomModeSelector.OnValueChanged -= SetQuickZoomMode;
			SmoothingSelector.OnValueChanged -= SetSmoothingEnabled;
			InvertCockpitYSelector.OnValueChanged -= SetCockpitInvertY;
			InvertExternalYSelector.OnValueChanged -= SetExternalInvertY;
			BlockInputFreeCamSelector.OnValueChanged -= SetBlockInputFreeCam;
			ChaseCamRollSelector.OnValueChanged -= SetChaseCameraRoll;
		}

		private void Update() {
			// The ratio is compared exactly, so any width or height change, such as a window
			// resize, triggers a full re-sync. That re-sync recomputes the horizontal FOVs and the
			// slider ranges.
			float aspectRatio = (float)Screen.width / (float)Screen.height;

			// do not update sliders unnecessarily
			if (lastAspectRatio != aspectRatio) {
				SyncVisualsWithSettings();
			}

			lastAspectRatio = aspectRatio;
		}
		private void SyncVisualsWithSettings()
		{
			CameraShakeSlider.SetValueWithoutNotify(GameSettings.Camera.CameraShake * 100);

			// The stored vertical FOV is converted to horizontal and clamped to the cockpit
			// camera's range in the same units, so the slider never shows an angle outside those
			// limits.
			CockpitFOVSlider.SetValueWithoutNotify(
				Mathf.Clamp(
					ToHorizontal(GameSettings.Camera.DefaultCockpitFOV),
					ToHorizontal(FalconCockpitCamera.MinFOV),
					ToHorizontal(FalconCockpitCamera.MaxFOV)
				)
			);
			// The range is recomputed on every sync because the horizontal limits depend on the
			// current aspect ratio.
			CockpitFOVSlider.maxValue = ToHorizontal(FalconCockpitCamera.MaxFOV);
			CockpitFOVSlider.minValue = ToHorizontal(FalconCockpitCamera.MinFOV);

			ExternalFOVSlider.SetValueWithoutNotify(
				Mathf.Clamp(
					ToHorizontal(GameSettings.Camera.DefaultExternalFOV),
					ToHorizontal(FalconChaseCam.MinFOV),
					ToHorizontal(FalconChaseCam.MaxFOV)
				)
			);
			ExternalFOVSlider.maxValue = ToHorizontal(FalconChaseCam.MaxFOV);
			ExternalFOVSlider.minValue = ToHorizontal(FalconChaseCam.MinFOV);

			// The quick-zoom upper limit is half the cockpit's maximum vertical FOV. It is halved
			// before the conversion to horizontal.
			QuickZoomFOVSlider.SetValueWithoutNotify(
				Mathf.Clamp(
					ToHorizontal(GameSettings.Camera.QuickZoomFOV),
					ToHorizontal(FalconCockpitCamera.MinFOV),
					ToHorizontal(FalconCockpitCamera.MaxFOV / 2f)
				)
			);
			QuickZoomFOVSlider.maxValue = ToHorizontal(FalconCockpitCamera.MaxFOV / 2f);
			QuickZoomFOVSlider.minValue = ToHorizontal(FalconCockpitCamera.MinFOV);

			LookSpeedSlider.SetValueWithoutNotify(GameSettings.Camera.LookSpeed);
			MouseSensSlider.SetValueWithoutNotify(GameSettings.Camera.MouseLookSensitivity);
			SmoothingSlider.SetValueWithoutNotify(GameSettings.Camera.SmoothingSpeed);

			CockpitAutoCenterSelector.SetValueByBool(GameSettings.Camera.AutoCenterCockpit);
			ChaseAutoCenterSelector.SetValueByBool(GameSettings.Camera.AutoCenterChase);
			// Each enum selector gets its option list from the enum type before its current value
			// is chosen.
			MouseLookModeSelector.SetSelectableValues<MouseLookMode>();
			MouseLookModeSelector.SetValueByEnum(GameSettings.Camera.MouseLookMode);
			InvertCockpitYSelector.SetValueByBool(GameSettings.Camera.InvertCockpitMouseY);
			InvertExternalYSelector.SetValueByBool(GameSettings.Camera.InvertExternalMouseY);
			QuickZoomModeSelector.SetSelectableValues<HoldToggle>();
			QuickZoomModeSelector.SetValueByEnum(GameSettings.Camera.QuickZoomMode);
			SmoothingSelector.SetValueByBool(GameSettings.Camera.EnableSmoothing);
			BlockInputFreeCamSelector.SetSelectableValues<BlockInputFreeCam>();
			BlockInputFreeCamSelector.SetValueByEnum(GameSettings.Camera.BlockInputFreeCam);
			ChaseCamRollSelector.SetSelectableValues<ChaseRoll>();
			ChaseCamRollSelector.SetValueByEnum(GameSettings.Camera.ChaseRoll);
			
			// redraw camera shake
			CameraShakeSlider.SetValueWithoutNotify(GameSettings.Camera.CameraShake * 100);
		}

		public void ResetToDefaults()
		{
			// The fresh default object is shown in the controls first and then passed on through
			// ApplyCameraSettings.
			GameSettings.Camera = new();
			SyncVisualsWithSettings();
			GameSettings.ApplyCameraSettings();
		}

		private void SetCameraShake(float value)
		{
			// Snap to increments of 10
			int rounded = value.SnapInIncrements(10);
			// The slider works in percent, so a snapped 40 is stored as 0.4.
			GameSettings.Camera.CameraShake = rounded / 100f;
			// Writing the snapped value back without notify moves the handle onto the step without
			// calling this handler again. The other slider handlers do the same.
			CameraShakeSlider.SetValueWithoutNotify(rounded);
		}

		private void SetCockpitFOV(float value)
		{
			// Snap to increments of 1
			int rounded = value.SnapInIncrements(1);
			CockpitFOVSlider.SetValueWithoutNotify(rounded);
			// The slider shows a whole horizontal degree, but the value is stored as vertical for
			// the current aspect. The stored setting therefore keeps its meaning after a
			// resolution change and may be fractional.
			GameSettings.Camera.DefaultCockpitFOV = ToVertical(rounded);
			GameSettings.ApplyCameraSettings();
		}

		private void SetExternalFOV(float value) {
			// Snap to increments of 1
			int rounded = value.SnapInIncrements(1);
			ExternalFOVSlider.SetValueWithoutNotify(rounded);
			GameSettings.Camera.DefaultExternalFOV = ToVertical(rounded);
			GameSettings.ApplyCameraSettings();
		}

		private void SetLookSpeed(float value)
		{
			// Snap to increments of 5
			int rounded = value.SnapInIncrements(5);
			LookSpeedSlider.SetValueWithoutNotify(rounded);
			GameSettings.Camera.LookSpeed = rounded;
		}

		private void SetMouseSensitivity(float value)
		{
			// This rounds to one decimal place: 1.234 becomes RoundToInt(12.34) = 12, then 1.2.
			float rounded = Mathf.RoundToInt(value * 10) / 10f;
			MouseSensSlider.SetValueWithoutNotify(rounded);
			GameSettings.Camera.MouseLookSensitivity = rounded;
		}

		private void SetQuickZoomFOV(float value)
		{
			// Snap to increments of 1
			int rounded = value.SnapInIncrements(1);
			QuickZoomFOVSlider.SetValueWithoutNotify(rounded);
			GameSettings.Camera.QuickZoomFOV = ToVertical(rounded);
		}

		private void SetSmoothingSpeed(float value)
		{
			int rounded = value.SnapInIncrements(1);
			SmoothingSlider.SetValueWithoutNotify(rounded);
			GameSettings.Camera.SmoothingSpeed = rounded;
		}

		private void SetAutoCenterCockpit()
		{
			// Selector handlers take no argument and read the current value back from their own
			// selector.
			GameSettings.Camera.AutoCenterCockpit = CockpitAutoCenterSelector.GetValueAsBool();
		}

		private void SetAutoCenterChase()
		{
			GameSettings.Camera.AutoCenterChase = ChaseAutoCenterSelector.GetValueAsBool();
		}

		private float ToVertical(float horizontalFOV) {

			// The aspect is read from the screen at each call, so conversions follow the current
			// window rather than lastAspectRatio.
			float aspectRatio = (float)Screen.width / (float)Screen.height;

			return Camera.HorizontalToVerticalFieldOfView(horizontalFOV, aspectRatio);
		}

		private void SetMouseLookMode()
		{
			// This selector handler applies its change right away, unlike the other selector
			// handlers, which only write the field.
			GameSettings.Camera.MouseLookMode = MouseLookModeSelector.GetValueAsEnum<MouseLookMode>();
			GameSettings.ApplyCameraSettings();
		}

		private void SetSmoothingEnabled()
		{
			GameSettings.Camera.EnableSmoothing = SmoothingSelector.GetValueAsBool();
		}

		private void SetQuickZoomMode()
		{
			GameSettings.Camera.QuickZoomMode = QuickZoomModeSelector.GetValueAsEnum<HoldToggle>();
		}

		private void SetCockpitInvertY()
		{
			GameSettings.Camera.InvertCockpitMouseY = InvertCockpitYSelector.GetValueAsBool();
		}

		private void SetExternalInvertY()
		{
			GameSettings.Camera.InvertExternalMouseY = InvertExternalYSelector.GetValueAsBool();
		}

		private void SetBlockInputFreeCam()
		{
			GameSettings.Camera.BlockInputFreeCam = BlockInputFreeCamSelector.GetValueAsEnum<BlockInputFreeCam>();
		}

		private void SetChaseCameraRoll()
		{
			GameSettings.Camera.ChaseRoll = ChaseCamRollSelector.GetValueAsEnum<ChaseRoll>();
		}

		private float ToHorizontal(float verticalFOV) {

			float aspectRatio = (float)Screen.width / (float)Screen.height;

			// For example, a vertical 60 at 16:9 gives 2·atan(tan 30° × 1.778), which is about
			// 91.5 horizontal.
			return Camera.VerticalToHorizontalFieldOfView(verticalFOV, aspectRatio);
		}
	}
}
