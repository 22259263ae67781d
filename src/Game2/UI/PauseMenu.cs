/*
 * Runs the pause menu as an awaitable call. ShowPauseMenu wires each button, shows PauseRoot and
 * waits until a button sets result to something other than Waiting, then hides the menu, removes
 * the handlers and returns that value. Settings and Bindings open a prefab submenu with
 * DialogParent hidden and leave the pause menu running, while Finish Mission and Exit Game can go
 * through ModalConfirm first.
 */
using Falcon.UI;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Falcon.Game2.UI
{
	public class PauseMenu : MonoBehaviour 
	{
		/// <summary>
		/// Waiting marks "no answer yet"; because the wait only ends on another value, callers get
		/// Resume, FinishMission or PhotoMode unless the wait is cancelled.
		/// </summary>
		public enum Result
		{
			Waiting,
            Resume,
            FinishMission,
			PhotoMode,
        }

		[Header("References")]
        [SerializeField] GameObject PauseRoot;
        [SerializeField] GameObject DialogParent;
        [SerializeField] ModalConfirmDialog ModalConfirm;

        [Header("Prefabs")]
        [SerializeField] SettingsMenu SettingsMenuPrefab;
        [SerializeField] BindingsHandler BindingsMenuPrefab;

        [Header("Buttons")]
        [SerializeField] Button ResumeButton;
        [SerializeField] Button PhotoModeButton;
        [SerializeField] Button BindingsButton;
        [SerializeField] Button SettingsButton;
        [SerializeField] Button FinishMissionButton;
        [SerializeField] Button ExitGameButton;

        public async UniTask<Result> ShowPauseMenu(string finishMissionText, bool useConfirmationToEndMission)
        {
            FinishMissionButton.SetTextTMPro(finishMissionText);

            Result result = Result.Waiting;

            ResumeButton.onClick.AddListener(() => result = Result.Resume);
            PhotoModeButton.onClick.AddListener(() => result = Result.PhotoMode);
            // The handler is async, so the click returns at once while the submenu runs; result is
            // left alone, so the pause menu reappears after the submenu ends.
            SettingsButton.onClick.AddListener(async () =>
            {
                ShowPauseOptions(false);
                await Instantiate(SettingsMenuPrefab).RunSettingsMenu();
                ShowPauseOptions(true);
            });
            BindingsButton.onClick.AddListener(async () =>
            {
                ShowPauseOptions(false);
                await Instantiate(BindingsMenuPrefab).RunBindingsScreen();
                ShowPauseOptions(true);
            });
            FinishMissionButton.onClick.AddListener(async () =>
            {
                // When confirmation is required, a No answer leaves result at Waiting and the menu
                // stays open.
                if (useConfirmationToEndMission)
                {
                    if (await ModalConfirm.ShowDialog($"{finishMissionText}?", "Yes", "No"))
                    {
                        result = Result.FinishMission;
                    }
                }
                else
                {
                    result = Result.FinishMission;
                }
            });
            ExitGameButton.onClick.AddListener(async () =>
            {
                // Exit never sets result, so a declined exit just leaves the menu waiting.
                if (await ModalConfirm.ShowDialog($"Exit Game?", "Yes", "No"))
                {
                    Application.Quit();
                }
            });

            PauseRoot.SetActive(true);
            await UniTask.WaitUntil(() => result != Result.Waiting, cancellationToken: this.GetCancellationTokenOnDestroy());
            PauseRoot.SetActive(false);

            // Clearing every handler stops them from stacking up when the menu is shown again.
            ResumeButton.onClick.RemoveAllListeners();
            PhotoModeButton.onClick.RemoveAllListeners();
            BindingsButton.onClick.RemoveAllListeners();
            SettingsButton.onClick.RemoveAllListeners();
            FinishMissionButton.onClick.RemoveAllListeners();
            ExitGameButton.onClick.RemoveAllListeners();

            return result;
        }

        void ShowPauseOptions(bool show)
        {
            DialogParent.SetActive(show);
        }

    }
}
