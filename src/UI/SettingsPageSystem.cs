/*
 * Drives the system settings page. Awake lists the display's distinct resolutions and reads the
 * current resolution and fullscreen mode. Start connects each control to a handler and syncs the
 * controls with GameSettings.System. Resolution and fullscreen choices are held locally until the
 * apply button calls Screen.SetResolution. Anti-aliasing and VSync write GameSettings and apply
 * graphics at once, while the FPS limiter and head tracking only write GameSettings. The wizard
 * button runs the control setup dialog and re-syncs the controls after it closes.
 */
using System;
using System.Collections;
using System.Linq;
using Falcon.Game2;
using Falcon.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Falcon.UI
{
	public class SettingsPageSystem : MonoBehaviour, ISettingsPage
	{
        [Header("System")]
        [SerializeField]
        private TMP_Dropdown ResolutionDropdown;

        [SerializeField]
        private SettingsSelector FullscreenSelector;

        [SerializeField]
        private Button ApplyResolutionButton;

        [SerializeField]
        private Button RunConfigWizardButton;

        [Header("Quality")]
        [SerializeField]
        private SettingsSelector AntiAliasingSelector;

        [SerializeField]
        private SettingsSelector VSyncSelector;

        [SerializeField]
        private SettingsSelector FPSLimiterSelector;

        [SerializeField]
        private Slider FPSLimitSlider;

        [Header("Head tracking")]
        [SerializeField]
        private SettingsSelector UseHeadTrackingSelector;

        private Resolution[] resolutions = Array.Empty<Resolution>();

        /// <summary>
        /// Index into resolutions; it equals the dropdown index because both lists are built in the
        /// same order.
        /// </summary>
        private int currentRes = 0;

		/// <summary>
		/// 0 means exclusive fullscreen, 1 means fullscreen window and 2 means anything else, the
		/// same encoding as the fullscreen selector's index.
		/// </summary>
		private int screenMode;

		private void Awake()
		{
            // Building new Resolution values from width and height alone drops the refresh rate,
            // so Distinct merges modes that differ only in refresh rate; the list runs in the
            // reverse of Screen.resolutions order.
            resolutions = Screen.resolutions.Reverse().Select(resolution => new Resolution { width = resolution.width, height = resolution.height }).Distinct().ToArray();

            var options = new System.Collections.Generic.List<string>();

			int i;
            for (i = 0; i < resolutions.Length; i++)
            {
                options.Add($"{resolutions[i].width}x{resolutions[i].height}");

                if (Screen.width == resolutions[i].width && Screen.height == resolutions[i].height)
                {
                    // The last matching entry wins; if the window size matches none, index 0 stays
                    // selected.
                    currentRes = i;
                }
            }

			// A maximized window falls into 2, so applying it sets plain Windowed.
			screenMode = Screen.fullScreenMode switch
			{
				FullScreenMode.ExclusiveFullScreen => 0,
				FullScreenMode.FullScreenWindow => 1,
				_ => 2,
			};

            ResolutionDropdown.ClearOptions();
            ResolutionDropdown.AddOptions(options);
        }

        private void Start()
		{
            ResolutionDropdown.onValueChanged.AddListener(SelectResolution);
			FullscreenSelector.OnValueSelectedIndex += SelectFullscreen;
            ApplyResolutionButton.onClick.AddListener(ApplyCurrentlySelectedResolution);

            RunConfigWizardButton.onClick.AddListener(RunGameSetup);

            AntiAliasingSelector.OnValueSelectedIndex += SelectAntiAliasing;
			VSyncSelector.OnValueSelectedIndex += SetVSyncEnabled;

			FPSLimiterSelector.OnValueSelectedIndex += SetIsFramerateLimited;
			FPSLimitSlider.onValueChanged.AddListener(SetFramerateLimit);

			UseHeadTrackingSelector.OnValueSelectedIndex += SetUseHeadTracking;

            SyncVisualsWithSettings();
		}

		private void OnDestroy()
		{
			FullscreenSelector.OnValueSelectedIndex -= SelectFullscreen;
			AntiAliasingSelector.OnValueSelectedIndex -= SelectAntiAliasing;
			VSyncSelector.OnValueSelectedIndex -= SetVSyncEnabled;
			FPSLimiterSelector.OnValueSelectedIndex -= SetIsFramerateLimited;
			UseHeadTrackingSelector.OnValueSelectedIndex -= SetUseHeadTracking;
		}

		public void ResetToDefaults()
		{
			// Only SystemSettings are reset; the locally held resolution and screen mode keep
			// their values.
			GameSettings.System = new SystemSettings();
            SyncVisualsWithSettings();
			GameSettings.ApplyGraphicsSettings();
		}

        private void SelectResolution(int index)
		{
			currentRes = index;
		}

		private void SelectFullscreen(int index)
		{
            screenMode = index;
		}

		private void SelectAntiAliasing(int index)
		{
			GameSettings.System.AntiAliasing = index;
            GameSettings.ApplyGraphicsSettings();
		}

		private void SetVSyncEnabled(int index)
		{
			// Index 1 means on and any other index means off.
			GameSettings.System.VSync = index == 1;
            GameSettings.ApplyGraphicsSettings();
		}

		private void SetIsFramerateLimited(int index)
		{
			GameSettings.System.UseLockedFPS = index == 1;
		}

        private void SetFramerateLimit(float fpsLimit)
        {
			// The slider value is snapped in steps of 10 and written back without notification, so
			// the handle shows the stored value without calling this method again.
			int fpsInt = Maths.SnapInIncrements(fpsLimit, 10);
			GameSettings.System.LockedFPS = fpsInt;
			FPSLimitSlider.SetValueWithoutNotify(fpsInt);
		}

		private void SetUseHeadTracking(int index)
		{
			GameSettings.System.UseHeadTracking = index == 1;
		}

        private void SyncVisualsWithSettings()
		{
			// The setters here don't notify, so handlers don't rewrite settings or reapply
			// graphics. Head tracking is the exception: it runs SetUseHeadTracking, which stores
			// the same value again.
			FullscreenSelector.SetValueByIndex(screenMode, false);
			ResolutionDropdown.SetValueWithoutNotify(currentRes);
			AntiAliasingSelector.SetValueByIndex(GameSettings.System.AntiAliasing, false);
			VSyncSelector.SetValueByIndex(GameSettings.System.VSync ? 1 : 0, false);
			FPSLimiterSelector.SetValueByIndex(GameSettings.System.UseLockedFPS ? 1 : 0, false);
			FPSLimitSlider.SetValueWithoutNotify(GameSettings.System.LockedFPS);
			UseHeadTrackingSelector.SetValueByBool(GameSettings.System.UseHeadTracking, true);
		}

		private void ApplyCurrentlySelectedResolution()
		{
            FullScreenMode screenMode = this.screenMode switch
            {
                0 => FullScreenMode.ExclusiveFullScreen,
                1 => FullScreenMode.FullScreenWindow,
                _ => FullScreenMode.Windowed,
            };
            Screen.SetResolution(resolutions[currentRes].width, resolutions[currentRes].height, screenMode);
        }

        private void RunGameSetup()
		{
			StartCoroutine(MonitorControlSetup());
		}

		private IEnumerator MonitorControlSetup()
		{
			Coroutine controlSetupCoroutine = StartCoroutine(StartupDialogManager.Instance.RunFirstTimeControlSetup());
			// Yielding the started coroutine waits until the dialog loop ends, so the re-sync
			// picks up whatever the setup changed.
			yield return controlSetupCoroutine;

			SyncVisualsWithSettings();
		}
        
    }
}
