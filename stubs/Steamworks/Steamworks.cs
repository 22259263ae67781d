// Stand-in for Facepunch.Steamworks as the game uses it: a sign-in service that is never there. Init fails as
// it does when Steam is not running; the client stays invalid and logged off, presence and cloud calls do
// nothing.
using System;

namespace Steamworks
{
    public struct SteamId : IEquatable<SteamId>
    {
        public ulong Value;

        public bool Equals(SteamId other) => Value == other.Value;
        public override bool Equals(object obj) => obj is SteamId other && Equals(other);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString();
    }

    public static class SteamClient
    {
        public static bool IsValid => false;
        public static bool IsLoggedOn => false;
        public static SteamId SteamId => default;
        public static string Name => "";

        public static void Init(uint appid, bool asyncCallbacks = true) =>
            throw new Exception("SteamApi_Init returned false. Steam isn't running, couldn't find Steam, App ID is unreleased, or the App ID is not owned.");

        public static void Shutdown() { }
    }

    public static class SteamFriends
    {
        public static bool SetRichPresence(string key, string value) => false;
        public static void ClearRichPresence() { }
    }

    public static class SteamRemoteStorage
    {
        public static bool FileExists(string filename) => false;
        public static bool FileWrite(string filename, byte[] data) => false;
        public static byte[] FileRead(string filename) => null;
    }
}

namespace Steamworks.Data
{
    // The game imports this namespace; none of its types are used.
    internal static class Unused { }
}
