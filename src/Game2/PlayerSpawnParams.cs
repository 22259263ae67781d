/*
 * Holds the player's spawn choices, with a default aircraft, loadout name, faction and airfield
 * for any value a caller leaves unset.
 */
using Falcon.Game2.InstantAction;
using Falcon.Stores;

namespace Falcon.Game2
{
    public class PlayerSpawnParams
    {
        public StartLocation StartLocation;
        public string PlayerAircraftName = "AV8B";
        public string LoadoutName = "Clean";
        public string Faction = "USA";
        public Loadout CustomLoadout = new Loadout();

        public string Airfield = "EastField";
    }
}
