/*
 * Activates the dialog when forced, or when the version stored in GameSettings.OneTime differs
 * from Application.version. This method never deactivates it. The link method passes a fixed
 * address to Application.OpenURL.
 */
using Falcon.Constants;
using Falcon.Game2;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Falcon.UI
{
    public class DialogEarlyAccess : MonoBehaviour
    {
        public void OpenIfNecessary(bool forceOpen)
        {
            if (forceOpen || GameSettings.OneTime.Version != Application.version)
            {
                gameObject.SetActive(true);
            }
        }

        public void OpenDiscordLink()
        {
            Application.OpenURL("https://community.example/invite");
        }
    }
}
