/*
 * Asks once whether to use head tracking. OpenIfNecessary shows the dialog while
 * GameSettings.OneTime.showHeadTrackingSetup is true or when forced. Both buttons store the answer
 * in GameSettings.System.UseHeadTracking and save system settings. They then clear the one-time
 * flag, save it and hide the dialog, so either answer stops it opening on its own.
 */
using UnityEngine;
using UnityEngine.UI;
using Falcon.Game2;

namespace Falcon.UI
{
    public class DialogHeadTrackingFirstTime : MonoBehaviour
    {
        public bool IsOpen { get => gameObject.activeSelf; }

        [SerializeField] private Button YesButton;
        [SerializeField] private Button NoButton;

        private void Awake()
        {
            YesButton.onClick.AddListener(SelectYes);
            NoButton.onClick.AddListener(SelectNo);
        }

        private void SelectYes()
        {
            GameSettings.System.UseHeadTracking = true;
            GameSettings.SaveSystemSettings();

            GameSettings.OneTime.showHeadTrackingSetup = false;
            GameSettings.SaveOneTimeSettings();

            gameObject.SetActive(false);
        }

        private void SelectNo()
        {
            GameSettings.System.UseHeadTracking = false;
            GameSettings.SaveSystemSettings();

            GameSettings.OneTime.showHeadTrackingSetup = false;
            GameSettings.SaveOneTimeSettings();

            gameObject.SetActive(false);
        }

        /// <summary>
        /// If the player has never seen this before, this will open automatically.
        /// Override it with forceOpen.
        /// </summary>
        /// <param name="forceOpen"></param>
        public void OpenIfNecessary(bool forceOpen)
        {
            // Flag false and forceOpen false gives false, so the dialog is also hidden when not
            // needed.
            bool open = GameSettings.OneTime.showHeadTrackingSetup | forceOpen;
            gameObject.SetActive(open);
        }
    }
}
