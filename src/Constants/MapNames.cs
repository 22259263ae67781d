/*
 * Holds the one map name string as a shared constant.
 */
namespace Falcon.Constants
{
    public static class MapNames
    {
        public static readonly string ActionIsland = "ActionIsland";
    }
}
