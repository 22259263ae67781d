/*
 * Runs the main menu: a camera pair framed on an airfield tower view and buttons whose choice is
 * returned asynchronously. InitializeCamerasOnAirfield stores the tower position that Update uses
 * each frame to place the exterior camera. RunMainMenu attaches handlers that record a Result,
 * waits until one is set, then removes the handlers and returns it.
 */
using Cysharp.Threading.Tasks;
using Falcon.Game2.UI;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Falcon.Game2
{
	public class MainMenu : MonoBehaviour
	{
		[Header("UI")]
		[SerializeField] private Canvas MainMenuUI;
		[SerializeField] private ModalConfirmDialog ModalDialog;

		[Header("Cameras")]
		[SerializeField] private Camera InteriorCam;
		[SerializeField] private Camera ExteriorCam;

		[Header("Menu Buttons")]
		[SerializeField] private Button ArenaButton;
		[SerializeField] private Button QuickBattleButton;
		[SerializeField] private Button DatabaseButton;
		[SerializeField] private Button SettingsButton;
		[SerializeField] private Button QuitButton;

		public enum Result
		{
			Arena,
			QuickBattle,
			Database,
			Settings,
			ExitGame,
		}

		void Awake()
		{

		}

		void Update()
		{
			var entCamOffset = InteriorCam.transform.localPosition;
			// The interior camera's local position acts as an offset from the stored tower
			// position. For example, a local offset of (0, 0.5, 0) with the tower at (10, 20, 30)
			// places the exterior camera at (10, 20.5, 30).
			ExteriorCam.transform.position = entCamOffset + exteriorPosition;
			ExteriorCam.transform.rotation = InteriorCam.transform.rotation;
		}

		public void EnableCameras(bool shouldEnable)
		{
			InteriorCam.enabled = shouldEnable;
			ExteriorCam.enabled = shouldEnable;
		}

		public void ShowMainMenu(bool show)
		{
			// Showing also reactivates the canvas in case ShowMainMenuUI hid it; hiding leaves the
			// canvas as it is.
			if (show)
				MainMenuUI.gameObject.SetActive(true);

			gameObject.SetActive(show);
		}

		public void ShowMainMenuUI(bool show)
		{
			MainMenuUI.gameObject.SetActive(show);
		}

		public async UniTask<Result> RunMainMenu()
		{
			Result result = Result.ExitGame;
			bool hasResult = false;

			ArenaButton.onClick.AddListener(() =>
			{
				result = Result.Arena;
				hasResult = true;
			});

			QuickBattleButton.onClick.AddListener(() =>
			{
				result = Result.QuickBattle;
				hasResult = true;
			});

			DatabaseButton.onClick.AddListener(() =>
			{
				result = Result.Database;
				hasResult = true;
			});

			SettingsButton.onClick.AddListener(() =>
			{
				result = Result.Settings;
				hasResult = true;
			});

			QuitButton.onClick.AddListener(async () =>
			{
				// Declining leaves hasResult false, so the wait continues.
				if (await ModalDialog.ShowDialog("Exit Game?", "Yes", "No"))
				{
					result = Result.ExitGame;
					hasResult = true;
				}
			});

			// Checks the flag once per Update and is cancelled when this component is destroyed.
			await UniTask.WaitUntil(() => hasResult, PlayerLoopTiming.Update, this.GetCancellationTokenOnDestroy());

			// Clearing the listeners stops a later call from stacking duplicate handlers; it also
			// removes any listener added elsewhere.
			ArenaButton.onClick.RemoveAllListeners();
			QuickBattleButton.onClick.RemoveAllListeners();
			DatabaseButton.onClick.RemoveAllListeners();
			SettingsButton.onClick.RemoveAllListeners();
			QuitButton.onClick.RemoveAllListeners();

			return result;
		}

		public void InitializeCamerasOnAirfield(Airfield2 airfield)
		{
			var camSpot = airfield.GetTowerView();
			InteriorCam.transform.rotation = camSpot.rotation;
			ExteriorCam.transform.rotation = camSpot.rotation;
			exteriorPosition = camSpot.position;
			ExteriorCam.transform.position = exteriorPosition;
		}

		private Vector3 exteriorPosition = Vector3.zero;
	}
}
