/*
 * Runs the startup dialogs one after another: changelog, early access, control setup, then head
 * tracking. Each waits until the previous one has closed. At the end it stores the application
 * version and saves the one-time settings. Awake sets Instance so other scripts can run the
 * control setup on its own.
 */
using System.Collections;
using Falcon.Game2;
using UnityEngine;

namespace Falcon.UI
{
	public class StartupDialogManager : MonoBehaviour
	{
        public static StartupDialogManager Instance { get; private set; }

        [SerializeField]
		private DialogEarlyAccess EarlyAccess;
		[SerializeField]
		private DialogNewVersion Changelog;
        [SerializeField]
        private DialogFirstTimeControlSetup FirstTimeControlSetup;
        [SerializeField]
		private DialogHeadTrackingFirstTime HeadTrackingSetup;

		private void Awake()
		{
			Instance = this;
		}

		private void Start()
		{
			StartCoroutine(RunStartDialogs(false));
		}

		public IEnumerator RunFirstTimeControlSetup()
		{
            FirstTimeControlSetup.OpenIfNecessary(true);
            // Opened with force true and then polled each frame until closed, so a caller can wait
            // on it as a coroutine.
            while (FirstTimeControlSetup.IsOpen)
            {
                yield return null;
            }
        }

        private void TestDialogs()
		{
			StartCoroutine(RunStartDialogs(true));
		}

		private IEnumerator RunStartDialogs(bool forceSequence)
		{
			Changelog.OpenIfNecessary(forceSequence);
			while(Changelog.IsOpen)
			{
				yield return null;
			}

			EarlyAccess.OpenIfNecessary(forceSequence);
			// Early access is waited on through its GameObject's active state rather than IsOpen.
			while (EarlyAccess.gameObject.activeSelf)
			{
				yield return null;
			}

			FirstTimeControlSetup.OpenIfNecessary(forceSequence);
			while (FirstTimeControlSetup.IsOpen)
			{
				yield return null;
			}

			HeadTrackingSetup.OpenIfNecessary(forceSequence);
			while (HeadTrackingSetup.IsOpen)
			{
				yield return null;
			}

			GameSettings.OneTime.Version = Application.version;
            GameSettings.SaveOneTimeSettings();
		}
	}
}
