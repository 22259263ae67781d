/*
 * Holds the currently selected game mode as one shared static value.
 */
namespace Falcon.Game
{
    public static class GameMode
    {
        public enum Mode
        {
            Menu,
            InstantAction,
            Arena
        }

        public static Mode Selected;
    }
}
