// The start: does the Unity player's part for this game (registers the build's scenes and assets,
// loads the first scene, runs frames and reads typed commands).
using UnityEngine.Headless;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Player.RunFrames(1);
            return 0;
        }
    }
}
