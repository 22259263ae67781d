/*
 * Shows the SteamStuff state as one of three labels, rewriting the text only on the first frame
 * and when either flag changes. Online takes priority, so it shows even if initialization reads
 * false. Initialized but not online shows Offline, and neither shows Standalone.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Falcon.UI
{
    public class SteamStatusDisplay : MonoBehaviour
    {
        public Text steamText;

        private bool wasInitialized = false;
        private bool wasOnline = false;
        /// <summary>
        /// Forces the first Update to write the text even when both flags start out false and match
        /// the cached values.
        /// </summary>
        private bool hasFirstUpdateRan = false;

        private void Update()
        {
            bool initialized = SteamStuff.IsInitialized;
            bool online = SteamStuff.IsOnline;
            if (initialized != wasInitialized || online != wasOnline || !hasFirstUpdateRan)
            {
                UpdateText(initialized, online);
                wasInitialized = initialized;
                wasOnline = online;
                hasFirstUpdateRan = true;
            }
        }

        private void UpdateText(bool isInitialized, bool isOnline)
        {
            if (isOnline)
            {
                steamText.text = "Online";
                return;
            }

            if (isInitialized)
            {
                steamText.text = "Offline";
                return;
            }

            steamText.text = "Standalone";
        }
    }
}
