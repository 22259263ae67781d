using UnityEngine;

using Rewired;

namespace Falcon
{
    public static class RewiredUtils
    {
        private static Rewired.Player player = null;

        /// <summary>
        /// The first read fetches player 0 and caches it; later reads return that cached object
        /// without calling ReInput.
        /// </summary>
        public static Rewired.Player Player
        {
            get
            {
                if (doesPlayerNeedInitialization)
                {
                    InitializePlayer();
                }
                return player;
            }
        }
        /// <summary>
        /// Cleared by the first fetch; the cache is filled only while this is true.
        /// </summary>
        private static bool doesPlayerNeedInitialization = true;

        // I have absolutely no solid evidence that this will make Rewired faster, but I'm going to run with it.
        // Rewired's documentation recommends calling ReInput.players.GetPlayer(id)
        // after every action you want to do. That is probably fine for a button press
        // (not one we expect to gather their input or get an individual button press
        // multiple times consistently), but for an analog axis it causes hitching.
        // A better method would be to store the player in a variable and reference that
        // until we need to do something to the player (not the player's input) like
        // resetting them mid-match. In that case, we just set it to null again here
        // to have it re-assigned when someone calls this instance.
        // This should all be maximally efficient because it removes the action of calling
        // a function that, although optimized, was not called in an efficient manner
        // and has a long way it gets to the player.

        private static void InitializePlayer()
        {
            // Only player 0 is fetched, so every helper using this property acts on that one
            // player.
            player = ReInput.players.GetPlayer(0);
            doesPlayerNeedInitialization = false;
        }
    }
}
