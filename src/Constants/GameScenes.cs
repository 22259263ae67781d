/*
 * String constants naming the game's scenes; each must match a scene name exactly for lookups by
 * name to succeed.
 */
namespace Falcon.Constants
{
    // Names of all scenes in the game
    public static class GameScenes
    {
        public static readonly string DatabaseMode = "DatabaseMode";

        public static readonly string G2GameEssentials = "GameEssentials";

        public static readonly string G2MainMenu = "MainMenu2";

        public static readonly string G2FlightGame = "FlightGame";
    }
}
