// Stand-in for UnityEngine.Application: paths beside the running binary and under FALCON_DATA_PATH,
// quitting ends the host's loop, URLs are only logged.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        WindowsPlayer = 2,
        LinuxPlayer = 13
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event Action quitting;

        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        public static string dataPath => AppContext.BaseDirectory;

        public static string persistentDataPath
        {
            get
            {
                string path = System.Environment.GetEnvironmentVariable("FALCON_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), ".falcon");
                return path;
            }
        }

        public static string version => "1.0.0";
        public static string productName => "Falcon";
        /// <summary>
        /// Always LinuxPlayer, whatever system runs the code, unlike Unity, which reports the
        /// platform actually running.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static bool isPlaying => true;
        public static bool isFocused => true;
        public static int targetFrameRate { get; set; } = -1;

        internal static bool QuitRequested;

        public static void Quit()
        {
            if (QuitRequested) return;
            QuitRequested = true;
            quitting?.Invoke();
            Lifecycle.BroadcastQuit();
        }

        /// <summary>
        /// The exit code is ignored here, while Unity hands it to the process as its exit status.
        /// </summary>
        public static void Quit(int exitCode) => Quit();

        public static void OpenURL(string url) => Debug.Log($"OpenURL: {url}");

        internal static void RaiseLog(string condition, string stackTrace, LogType type) =>
            logMessageReceived?.Invoke(condition, stackTrace, type);
    }
}
