/*
 * Global pause switch: stores the flag, notifies listeners, mutes the FMOD master bus and sets
 * Time.timeScale to 0 or 1.
 */
using System;
using FMODUnity;
using UnityEngine;

namespace Falcon
{
    public static class GamePause
    {
        private const string masterBusName = "Bus:/Master";

        public static bool IsPaused { get; private set; } = false;
        public static Action<bool> OnPaused = null;

        public static void PauseGame(bool pause)
        {
            // Set before OnPaused is invoked so that listeners reading IsPaused see the new value.
            IsPaused = pause;
            OnPaused?.Invoke(pause);
            MuteGlobalAudio(pause);
            // A time scale of 0 also stops FixedUpdate and scaled delta time.
            Time.timeScale = (IsPaused) ? 0f : 1f;
        }

        public static void PauseGame() => PauseGame(true);
        public static void ResumeGame() => PauseGame(false);

        private static void MuteGlobalAudio(bool mute)
        {
            RuntimeManager.GetBus(masterBusName).setMute(mute);
        }

        public static void TogglePause() => PauseGame(!IsPaused);
    }
}
