/*
 * Checks how the host starts on a fresh data path: the menu map loads, the main menu's buttons
 * appear, and all six settings files are written. It also checks that Quit asks first and quits
 * only when confirmed. Both tests advance game time through Player before they look at the
 * interface.
 */
using System;
using System.IO;
using Falcon.Game2;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Falcon.Tests
{
    // The start as the host runs it: the first scene, the menu map, the main menu and the settings on disk.
    public class StartTests : GameStartTest
    {
        [Fact]
        public void TheGameStartsIntoTheMainMenuOverTheMenuMap()
        {
            // RunUntil returns false when the map has not loaded within 10 seconds of game time,
            // which fails the test.
            Assert.True(Player.RunUntil(() => GameLogic.Instance.IsMapLoaded, 10f));
            Player.RunSeconds(2f);

            var shown = UserInterface.Lines();
            foreach (string button in new[] { "ArenaButton", "QuickBattleButton", "DatabaseButton", "SettingsButton", "QuitButton" })
                Assert.Contains(shown, line => line.StartsWith($"[{button}]"));
            // No ProgressLabel line means the loading display is gone.
            Assert.DoesNotContain(shown, line => line.StartsWith("ProgressLabel"));
            Assert.Equal("ActionIsland", GameLogic.Instance.LoadedMap.MapName);
            foreach (string file in new[] { "Audio", "Gameplay", "Camera", "System", "Controls", "OneTime" })
                Assert.True(File.Exists(Path.Combine(dataPath, "Settings", file + ".cfg")), file);
        }

        [Fact]
        public void QuitAsksFirstAndDecliningKeepsTheMenuWaiting()
        {
            Player.RunSeconds(3f);
            Assert.True(UserInterface.Click("QuitButton"));
            // One frame is enough for the exit dialog to appear.
            Player.Frame();
            Assert.Contains("TitleText: Exit Game?", UserInterface.Lines());

            Assert.True(UserInterface.Click("Deny"));
            Player.RunSeconds(1f);
            // Declining must leave the quit unrequested, even after a second of play.
            Assert.False(Player.QuitRequested);
            Assert.DoesNotContain("TitleText: Exit Game?", UserInterface.Lines());

            UserInterface.Click("QuitButton");
            Player.Frame();
            UserInterface.Click("Confirm");
            // Confirm gets up to two seconds to set QuitRequested.
            Assert.True(Player.RunUntil(() => Player.QuitRequested, 2f));
        }
    }
}
