// Stand-in for the Discord Game SDK's C# binding as the game uses it: the Discord client is never running,
// so creating the SDK object fails with NotRunning, as it does when Discord is closed.
using System;

namespace Discord
{
    public enum Result
    {
        Ok = 0,
        NotRunning = 27
    }

    public enum CreateFlags
    {
        Default = 0,
        NoRequireDiscord = 1
    }

    public enum ActivityType
    {
        Playing = 0
    }

    public class ResultException : Exception
    {
        public readonly Result Result;

        public ResultException(Result result) : base(result.ToString()) { Result = result; }
    }

    public struct ActivityAssets
    {
        public string LargeImage;
        public string LargeText;
    }

    public struct ActivityTimestamps
    {
        public long Start;
    }

    public struct Activity
    {
        public ActivityType Type;
        public string State;
        public string Details;
        public ActivityTimestamps Timestamps;
        public ActivityAssets Assets;
    }

    public class ActivityManager
    {
        public delegate void UpdateActivityHandler(Result result);

        internal ActivityManager() { }

        public void UpdateActivity(Activity activity, UpdateActivityHandler callback) => callback?.Invoke(Result.NotRunning);
    }

    public class Discord : IDisposable
    {
        public Discord(long clientId, ulong flags) => throw new ResultException(Result.NotRunning);

        public ActivityManager GetActivityManager() => new ActivityManager();

        public void RunCallbacks() => throw new ResultException(Result.NotRunning);

        public void Dispose() { }
    }
}
