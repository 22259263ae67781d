using System;
using System.IO;
using Falcon.Game2;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Falcon.Tests
{
    // A test of the game as the host runs it: from a blank player and an empty data folder, the build's content
    // registered and the first scene loaded.
    public abstract class GameStartTest : IDisposable
    {
        protected readonly string dataPath = Application.persistentDataPath;

        protected GameStartTest()
        {
            if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
            StartGame();
        }

        protected static void StartGame()
        {
            Player.Reset();
            Host.Content.Register();
            Player.LoadFirstScene(Host.Content.FirstScene);
        }

        // Until the menu map is loaded and the main menu shown.
        protected static void ToMainMenu()
        {
            Assert.True(Player.RunUntil(() => GameLogic.Instance.IsMapLoaded, 10f));
            Player.RunSeconds(1f);
        }

        // The floating origin's offset is static and outlives a reset: the world is put back first, as ending a
        // flight does.
        public virtual void Dispose()
        {
            FlightGame.Instance?.FloatingOrigin.ResetOrigin();
            Player.Reset();
            if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
        }
    }
}
