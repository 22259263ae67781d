// The build's content: the scenes in build order and the Resources assets whose values or wiring matter.
// Any other Resources path gives a blank placeholder (missing art).
using Falcon.Constants;
using Falcon.World;
using UnityEngine;
using UnityEngine.Headless;

namespace Host
{
    public static class Content
    {
        public static string FirstScene => GameScenes.G2GameEssentials;

        public static void Register()
        {
            Player.RegisterScene(GameScenes.G2GameEssentials, GameEssentials.Build);
            Player.RegisterScene(MapNames.ActionIsland, ActionIsland.Build);
            Player.RegisterScene(GameScenes.G2FlightGame, FlightGameScene.Build);
            Player.RegisterScene(GameScenes.DatabaseMode, DatabaseScene.Build);
            DevScenes.Register();

            Player.RegisterResource("GameMaterials", () =>
            {
                MaterialLibrary library = ScriptableObject.CreateInstance<MaterialLibrary>();
                library.name = "GameMaterials";
                foreach (string surface in new[] { "water", "grass", "road", "sand" })
                    Scenery.SetAsset(library, surface, new PhysicMaterial(surface));
                return library;
            });
            AircraftAssets.Register();
            UnitAssets.Register();
            ArenaAssets.Register();
            SystemsAssets.Register();
            CombatAssets.Register();
        }
    }
}
