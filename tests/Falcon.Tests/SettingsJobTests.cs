/*
 * Drives the settings menu and the first-start dialogs through the headless host, checking both
 * what the interface shows and what ends up in the .cfg files under the data path's Settings
 * folder. Each step goes through Click, which fails the test when a named control cannot be
 * clicked and then runs two frames so the page can react. Saved reads a written file back as JSON.
 * The constructor lets the start settle before any click, and Dispose puts the screen back to a
 * 1920x1080 full-screen window after a test may have changed it.
 */
using System;
using System.IO;
using Falcon.Audio;
using Falcon.Game2;
using Falcon.UI;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Headless;
using UnityEngine.UI;
using Xunit;

namespace Falcon.Tests
{
    // The settings menu from the main menu, its pages, and the dialogs of a first start, as the host runs them.
    public class SettingsJobTests : GameStartTest
    {
        public SettingsJobTests()
        {
            // Three seconds of play let the start finish, so the main menu or the first-start
            // dialogs are already up when a test begins clicking.
            Player.RunSeconds(3f);
        }

        public override void Dispose()
        {
            base.Dispose();
            // The System test applies 1280x720 windowed, so the screen is reset after the base
            // disposal to the 1920x1080 that test expects before Apply.
            Screen.SetResolution(1920, 1080, FullScreenMode.FullScreenWindow);
        }

        // A click, then the frames a page needs to start.
        static void Click(string name)
        {
            // The control's name is passed as the failure message, so a missed click names the
            // control it could not find.
            Assert.True(UserInterface.Click(name), name);
            Player.RunFrames(2);
        }

        static T Control<T>(string name) where T : Component => UserInterface.Find(name).GetComponent<T>();

        JObject Saved(string file) => JObject.Parse(File.ReadAllText(Path.Combine(dataPath, "Settings", file + ".cfg")));

        static void OpenSettings(string page)
        {
            Click("SettingsButton");
            // A null page leaves the menu on the page it opens with, which these tests find to be
            // the System page.
            if (page != null) Click(page);
        }

        [Fact]
        public void SettingsSwitchPagesResetToDefaultsAndCloseSavesAllBackToTheMenu()
        {
            OpenSettings(null);
            var shown = UserInterface.Lines();
            // The System tab is the open page, so its button shows disabled, and the main menu's
            // buttons are hidden behind the settings.
            Assert.Contains("[systemButton] System (disabled)", shown);
            Assert.DoesNotContain(shown, line => line.StartsWith("[ArenaButton]"));

            Click("cameraButton");
            Assert.Equal(58.7f, GameSettings.Camera.DefaultCockpitFOV, 2);
            Assert.Contains("InvertCockpitYSelector: Off", UserInterface.Lines());
            Assert.DoesNotContain("[ApplyResolutionButton] Apply Resolution", UserInterface.Lines());
            Click("InvertCockpitYSelectorRight");
            Assert.True(GameSettings.Camera.InvertCockpitMouseY);
            // Defaults reverts the invert change both in GameSettings and on the selector's label.
            Click("defaultsButton");
            Assert.False(GameSettings.Camera.InvertCockpitMouseY);
            Assert.Contains("InvertCockpitYSelector: Off", UserInterface.Lines());
            // ChaseRoll is changed after Defaults and left that way, so the close can be seen
            // saving it: Camera.cfg later holds 1.
            Click("ChaseCamRollSelectorRight");

            // With the Settings folder deleted just before the close, the existence checks below
            // prove that the close writes all six files again.
            Directory.Delete(Path.Combine(dataPath, "Settings"), true);
            Click("closeButton");
            Player.RunFrames(2);
            Assert.Contains(UserInterface.Lines(), line => line.StartsWith("[ArenaButton]"));
            Assert.DoesNotContain(UserInterface.Lines(), line => line.StartsWith("[closeButton]"));
            foreach (string file in new[] { "Audio", "Gameplay", "Camera", "System", "Controls", "OneTime" })
                Assert.True(File.Exists(Path.Combine(dataPath, "Settings", file + ".cfg")), file);
            Assert.Equal(1, (int)Saved("Camera")["ChaseRoll"]);
        }

        [Fact]
        public void AudioSliderSetsTheBusVolumeAndIsSavedOnClose()
        {
            OpenSettings("audioButton");
            StringWriter output = new StringWriter();
            // After the two commands the output holds only the second one's error, so a set that
            // matches a shown slider writes nothing to the writer.
            Host.Program.Run("set master 40", output);
            Host.Program.Run("set nothing 5", output);
            Assert.Equal("No shown slider or dropdown named 'nothing' takes '5'.", output.ToString().Trim());
            Assert.Contains("[master]  = 40", UserInterface.Lines());

            // Slider value 40 of 100 becomes 0.4, and the same value reaches GameSettings,
            // AudioLevels and the FMOD master bus.
            Assert.Equal(0.4f, GameSettings.Audio.MasterVolume, 3);
            Assert.Equal(0.4f, AudioLevels.Master.Volume, 3);
            FMODUnity.RuntimeManager.GetBus("bus:/Master").getVolume(out float busVolume);
            Assert.Equal(0.4f, busVolume, 3);
            Click("closeButton");
            Assert.Equal(0.4f, (float)Saved("Audio")["MasterVolume"], 3);
        }

        [Fact]
        public void GameplayHudStyleAndScaleAreSavedOnClose()
        {
            OpenSettings("gameplayButton");
            Assert.Contains("HudStyleSelector: HMD", UserInterface.Lines());
            Click("HudStyleSelectorRight");
            // The slider is set directly, without a click, so the frames run by the next Click let
            // the change show. The value 87 comes out as 85 on the label and as 0.85 in the file.
            Control<Slider>("HudScaleSlider").value = 87;
            Click("GunAmmoSelectorLeft");

            Assert.Contains("HudStyleSelector: Fixed", UserInterface.Lines());
            Assert.Contains("[HudScaleSlider]  = 85", UserInterface.Lines());
            Click("closeButton");
            JObject saved = Saved("Gameplay");
            Assert.Equal(1, (int)saved["HudStyle"]);
            Assert.Equal(0.85f, (float)saved["HudScale"], 3);
            Assert.Equal(0, (int)saved["GunAmmo2"]);
        }

        [Fact]
        public void SystemResolutionAndWindowModeApplyOnlyOnApply()
        {
            OpenSettings(null);
            Assert.Contains("FullscreenSelector: Borderless Window", UserInterface.Lines());
            // Neither the resolution nor the window mode changes the screen at once, while VSync
            // does: vSyncCount is already 1 but the width stays 1920 until Apply.
            Host.Program.Run("set ResolutionDropdown 1280x720", Console.Out);
            Click("FullscreenSelectorRight");
            Click("VSyncSelectorRight");
            Assert.Equal(1, QualitySettings.vSyncCount);
            Assert.Equal(1920, Screen.width);

            Click("ApplyResolutionButton");
            Assert.Equal((1280, 720), (Screen.width, Screen.height));
            Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
            Click("closeButton");
            Assert.True((bool)Saved("System")["VSync"]);
        }

        [Fact]
        public void ControlsPageOpensTheBindingsScreenUntilDone()
        {
            OpenSettings("controlsButton");
            // The value 2.7 is stored as 2.5.
            Control<Slider>("ThrottleSpeedSlider").value = 2.7f;
            Assert.Equal(2.5f, GameSettings.Controls.ThrottleSpeed);

            Click("BindingsButton");
            // Bindings opens Rewired's ControlMapper. Done closes it, removes the BindingsHandler
            // and returns to the controls page.
            Assert.True(UnityEngine.Object.FindObjectOfType<Rewired.UI.ControlMapper.ControlMapper>().isOpen);
            Click("Done");
            Assert.Null(UnityEngine.Object.FindObjectOfType<BindingsHandler>());
            Assert.Contains("[BindingsButton] Bindings", UserInterface.Lines());
        }

        [Fact]
        public void FirstStartDialogsRunOnceAndRecordTheVersion()
        {
            // The file must exist when ViewChangeLogButton is clicked; the finally block removes
            // it even when an assertion fails.
            string changelog = Path.Combine(Path.GetFullPath("./"), "changelog.txt");
            File.WriteAllText(changelog, "v1.0.0: carrier landings");
            try
            {
                Assert.Contains("Title: NEW VERSION | <color=grey>0.0.0.0</color> => <color=white>v1.0.0</color>", UserInterface.Lines());
                Click("ViewChangeLogButton");
                Assert.Contains("ChangelogText: v1.0.0: carrier landings", UserInterface.Lines());
                Assert.DoesNotContain("[ContinueButton] Continue", UserInterface.Lines());
            }
            finally { File.Delete(changelog); }
            Click("BackButton");
            Assert.DoesNotContain(UserInterface.Lines(), line => line.StartsWith("Title: NEW VERSION"));

            // Close, a control preset and Yes run the rest of the first start. Yes is saved as
            // UseHeadTracking true with showHeadTrackingSetup false, and the version is saved
            // without its leading "v".
            Click("CloseButton");
            Click("MKBButton");
            Click("YesButton");
            Assert.Equal("1.0.0", (string)Saved("OneTime")["Version"]);
            Assert.False((bool)Saved("OneTime")["showHeadTrackingSetup"]);
            Assert.True((bool)Saved("System")["UseHeadTracking"]);

            // A second start over the same data path must bring up none of the first-start
            // dialogs, since OneTime.cfg now records them as done.
            StartGame();
            Player.RunSeconds(3f);
            var shown = UserInterface.Lines();
            Assert.Contains(shown, line => line.StartsWith("[ArenaButton]"));
            Assert.DoesNotContain(shown, line => line.StartsWith("Title: NEW VERSION") || line.StartsWith("[MKBButton]") || line.StartsWith("[YesButton]"));
        }

        /// <summary>
        /// Each row pairs a preset button with the AutoGearFlapsMode and StickCurve it writes;
        /// SkipButton writes the same values as GamepadButton.
        /// </summary>
        [Theory]
        [InlineData("MKBButton", 0, 2f)]
        [InlineData("GamepadButton", 3, 2f)]
        [InlineData("JoystickButton", 0, 1f)]
        [InlineData("SkipButton", 3, 2f)]
        public void FirstTimeControlPresetsWriteControlsAndOneTime(string preset, int autoGearFlaps, float stickCurve)
        {
            // Continue and Close step past the version dialogs to the presets. Any preset then
            // leads on to the Yes prompt.
            Click("ContinueButton");
            Click("CloseButton");
            Click(preset);

            JObject controls = Saved("Controls");
            Assert.Equal(autoGearFlaps, (int)controls["AutoGearFlapsMode"]);
            Assert.Equal(stickCurve, (float)controls["StickCurve"]);
            Assert.True((bool)Saved("OneTime")["wasFirstTimeControlsSet"]);
            Assert.Contains("[YesButton] Yes", UserInterface.Lines());
        }
    }
}
