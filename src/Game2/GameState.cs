/*
 * Three top-level game states: main menu, database, and flying.
 */
namespace Falcon.Game2
{
    public enum GameState
    {
        MainMenu,
        Database,
        Flying
    }
}
