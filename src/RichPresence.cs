/*
 * Mirrors the game state to Steam and Discord presence. The last state, flight mode and aircraft
 * are cached so that any later call can rebuild the Flying details.
 */
using UnityEngine;
using Falcon;

namespace Falcon
{
    public static class RichPresence
    {
        public static void SetGameState(Game2.GameState state)
        {
            gameState = state;
            switch (gameState)
            {
                case Game2.GameState.MainMenu:

                    SteamStuff.SetStatusText("#StatusMainMenu");
                    DiscordStuff.SetActivity("Main Menu", "");

                    break;

                case Game2.GameState.Database:

                    SteamStuff.SetStatusText("#StatusDatabase");
                    DiscordStuff.SetActivity("Database", "");

                    break;

                // Details combine the cached values, so mode "Arcade" and aircraft "Jet" give
                // "Arcade - Jet"; both are empty until SetFlightState is called.
                case Game2.GameState.Flying:

                    SteamStuff.SetStatusText("#StatusFlying");
                    DiscordStuff.SetActivity("Flying", flightMode + " - " + aircraftType);

                    break;
            }
        }

        private static Game2.GameState gameState = Game2.GameState.MainMenu;

        private static string flightMode = "";
        private static string aircraftType = "";

        public static void SetFlightState(string flightMode, string aircraftType)
        {
            RichPresence.flightMode = flightMode;
            RichPresence.aircraftType = aircraftType;

            SteamStuff.SetStatusText("mode", flightMode);
            SteamStuff.SetStatusText("aircraft", aircraftType);

            SteamStuff.SetStatusText("#StatusFlying");
            // Re-applies the cached state so that Discord's Flying details pick up the new values.
            // If that state is not Flying, its own Steam status replaces the one set just above.
            SetGameState(gameState);
        }
    }
}
