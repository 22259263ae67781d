/*
 * A first-launch dialog for picking a control preset. OpenIfNecessary shows it until
 * GameSettings.OneTime.wasFirstTimeControlsSet is true, or whenever it is forced. Each preset
 * button replaces GameSettings.Controls with a fresh ControlSettings and then sets curves, auto
 * gear and flaps, mouse control and camera options. It then calls SaveSettings and hides the
 * dialog. Skipping leaves the control values alone but still marks the setup as done, so the
 * dialog won't open again unless forced.
 */
using UnityEngine;
using UnityEngine.UI;
using Falcon.Game2;
using Falcon.Game2.Settings;

namespace Falcon.UI
{
    public class DialogFirstTimeControlSetup : MonoBehaviour
    {
        public bool IsOpen { get => gameObject.activeSelf; }

        [SerializeField] private Button MKBButton;
        [SerializeField] private Button GamepadButton;
        [SerializeField] private Button JoystickButton;
        [SerializeField] private Button SkipButton;

        private void Awake()
        {
            MKBButton.onClick.AddListener(SelectMKB);
            GamepadButton.onClick.AddListener(SelectGamepad);
            JoystickButton.onClick.AddListener(SelectJoystick);
            SkipButton.onClick.AddListener(SkipDialog);
        }

        /// <summary>
        /// If the player has never seen this before, this will open automatically.
        /// Override it with forceOpen.
        /// </summary>
        /// <param name="forceOpen"></param>
        public void OpenIfNecessary(bool forceOpen)
        {
            // This also hides the dialog when it isn't needed. For example, flag true and
            // forceOpen false gives false.
            bool open = !GameSettings.OneTime.wasFirstTimeControlsSet | forceOpen;
            gameObject.SetActive(open);
        }

        public void SelectMKB()
        {
            // Set initial control settings to defaults
            GameSettings.Controls = new ControlSettings();

            // Setup some more settings.
            GameSettings.Controls.StickCurve = 2;
            GameSettings.Controls.RudderCurve = 1;
            GameSettings.Controls.AutoGearFlapsMode = AutoGearFlapsMode.Disabled;
            GameSettings.Controls.MouseControlMode = MouseControlMode.Enabled;
            // GameSettings.Camera is edited in place rather than replaced, so its other fields
            // keep their current values.
            GameSettings.Camera.MouseLookMode = MouseLookMode.Hold;
            GameSettings.Camera.AutoCenterCockpit = true;
            GameSettings.Camera.AutoCenterChase = true;
            
            SaveSettings();
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Differs from SelectMKB in setting AutoGearFlapsMode to Both and leaving cockpit and
        /// chase auto-centering off.
        /// </summary>
        public void SelectGamepad()
        {
            GameSettings.Controls = new ControlSettings();

            GameSettings.Controls.StickCurve = 2;
            GameSettings.Controls.RudderCurve = 1;
            GameSettings.Controls.AutoGearFlapsMode = AutoGearFlapsMode.Both;
            GameSettings.Controls.MouseControlMode = MouseControlMode.Enabled;
            GameSettings.Camera.MouseLookMode = MouseLookMode.Hold;
            GameSettings.Camera.AutoCenterCockpit = false;
            GameSettings.Camera.AutoCenterChase = false;

            SaveSettings();
            gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Differs from the gamepad preset in a StickCurve of 1 instead of 2 and in auto gear and
        /// flaps being disabled.
        /// </summary>
        public void SelectJoystick()
        {
            GameSettings.Controls = new ControlSettings();

            GameSettings.Controls.StickCurve = 1;
            GameSettings.Controls.RudderCurve = 1;
            GameSettings.Controls.AutoGearFlapsMode = AutoGearFlapsMode.Disabled;
            GameSettings.Controls.MouseControlMode = MouseControlMode.Enabled;
            GameSettings.Camera.MouseLookMode = MouseLookMode.Hold;
            GameSettings.Camera.AutoCenterCockpit = false;
            GameSettings.Camera.AutoCenterChase = false;

            SaveSettings();
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Skip this and go on.
        /// </summary>
        public void SkipDialog()
        {
            // The existing control settings are kept, but SaveSettings still writes them and sets
            // the one-time flag.
            SaveSettings();
            gameObject.SetActive(false);
        }

        private void SaveSettings()
        {
            // Set and save the one time settings to disk.
            GameSettings.OneTime.wasFirstTimeControlsSet = true;
            // The flag is set before both saves so the one-time settings written next include it.
            // The control save stores whatever the caller left in GameSettings.Controls.
            GameSettings.SaveControlSettings();
            GameSettings.SaveOneTimeSettings();
        }
    }
}
