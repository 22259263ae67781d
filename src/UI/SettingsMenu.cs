/*
 * Runs the main settings screen. Awake maps each SettingsPage value to a page prefab and a tab
 * button, and wires every tab button to SwitchPage. RunSettingsMenu opens the start page, then
 * waits until the close button raises a flag, saves all settings and destroys the menu. SwitchPage
 * keeps a single live page instance under pageRoot and remembers its ISettingsPage component,
 * which the defaults button then resets. Awake must run before RunSettingsMenu or SwitchPage,
 * because both read the dictionaries it builds.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Falcon.Game2;
using UnityEngine;
using UnityEngine.UI;

namespace Falcon.UI
{
	/// <summary>
	/// Main settings menu screen.
	/// </summary>
	public class SettingsMenu : MonoBehaviour
	{
		[Header("Page prefabs")]
		[SerializeField] private RectTransform systemPrefab = null;
		[SerializeField] private RectTransform gameplayPrefab = null;
		[SerializeField] private RectTransform cameraPrefab = null;
		[SerializeField] private RectTransform audioPrefab = null;
		[SerializeField] private RectTransform controlsPrefab = null;

		[Header("Tab buttons")]
		[SerializeField] private Button systemButton = null;
		[SerializeField] private Button gameplayButton = null;
		[SerializeField] private Button cameraButton = null;
		[SerializeField] private Button audioButton = null;
		[SerializeField] private Button controlsButton = null;
		[SerializeField] private Button bindingsButton = null;

		[Header("Unviersal Buttons")]
		[SerializeField] private Button closeButton = null;
		[SerializeField] private Button defaultsButton = null;

		[Space]
		[SerializeField] private RectTransform pageRoot = null;

		[Header("On Start")]
		[SerializeField] private SettingsPage activePageOnStart = default;

		/// <summary>
		/// SwitchPage indexes this dictionary directly, so a page value with no entry here throws
		/// KeyNotFoundException.
		/// </summary>
		private Dictionary<SettingsPage, RectTransform> pagePrefabs;
		/// <summary>
		/// Read only by SwitchPage to toggle interactable state; the click listeners are attached
		/// separately in Awake.
		/// </summary>
		private Dictionary<SettingsPage, Button> modeToButton;

		private RectTransform activePageObject;
		/// <summary>
		/// The page component found on activePageObject; it stays null until the first SwitchPage,
		/// and LoadDefaultsOnSelectedPage calls straight into it.
		/// </summary>
		private ISettingsPage activePage;

		/// <summary>
		/// Set by the close button and polled by RunSettingsMenu; nothing resets it, so one click
		/// ends the run.
		/// </summary>
		private bool isCloseRequested = false;

		private void Awake()
		{
			pagePrefabs = new Dictionary<SettingsPage, RectTransform>()
			{
				{ SettingsPage.System, systemPrefab },
				{ SettingsPage.Gameplay, gameplayPrefab },
				{ SettingsPage.Audio, audioPrefab },
				{ SettingsPage.Controls, controlsPrefab },
				{ SettingsPage.Camera, cameraPrefab }
			};

			// Define buttons for each page and assing callbacks
			modeToButton = new Dictionary<SettingsPage, Button>()
			{
				{ SettingsPage.System, systemButton },
				{ SettingsPage.Gameplay, gameplayButton },
				{ SettingsPage.Audio, audioButton },
				{ SettingsPage.Controls, controlsButton },
				{ SettingsPage.Camera, cameraButton }
			};
			systemButton.onClick.AddListener(() => SwitchPage(SettingsPage.System));
			gameplayButton.onClick.AddListener(() => SwitchPage(SettingsPage.Gameplay));
			audioButton.onClick.AddListener(() => SwitchPage(SettingsPage.Audio));
			controlsButton.onClick.AddListener(() => SwitchPage(SettingsPage.Controls));
			cameraButton.onClick.AddListener(() => SwitchPage(SettingsPage.Camera));

			// Universal actions
			closeButton.onClick.AddListener(() => isCloseRequested = true);
			defaultsButton.onClick.AddListener(() => LoadDefaultsOnSelectedPage());
		}

		public async UniTask RunSettingsMenu()
		{
			SwitchPage(activePageOnStart);

			// The token is tied to this component's destruction, so if the object is destroyed
			// some other way the wait is cancelled and the save and Destroy below do not run.
			await UniTask.WaitUntil(() => isCloseRequested, cancellationToken: this.GetCancellationTokenOnDestroy());

			// Save all the changes before destroying the settings screen
			GameSettings.SaveAllSettings();
			Destroy(this.gameObject);
		}

		public void SwitchPage(SettingsPage page)
		{
			// The previous page is destroyed before the new one is created, so only one page
			// instance sits under pageRoot at a time.
			if (activePageObject != null)
				Destroy(activePageObject.gameObject);

			// For example, switching to Audio makes the Audio tab non-interactable and every other
			// tab interactable.
			foreach (var mb in modeToButton)
				mb.Value.interactable = mb.Key != page; // disable the button for the current page

			activePageObject = Instantiate(pagePrefabs[page], pageRoot);
			// The prefab root must carry an ISettingsPage component for the defaults button to
			// reach the new page.
			activePage = activePageObject.GetComponent<ISettingsPage>();
		}

		/// <summary>
		/// Resets the settings of the currently active page to default values.
		/// </summary>
		public void LoadDefaultsOnSelectedPage()
		{
			activePage.ResetToDefaults();
		}

		#region Callbacks
		// These are for building the context menu on the left
		public void SwitchToSystemPage() { SwitchPage(SettingsPage.System); }
		public void SwichToGameplayPage() { SwitchPage(SettingsPage.Gameplay); }
		public void SwitchToCameraPage() { SwitchPage(SettingsPage.Camera); }
		public void SwitchToAudioPage() { SwitchPage(SettingsPage.Audio); }
		public void SwitchToControlsPage() { SwitchPage(SettingsPage.Controls); }
		#endregion

		/// <summary>
		/// These values are the dictionary keys in Awake and the serialized value of
		/// activePageOnStart, which Unity stores as an integer, so reordering them changes which
		/// page opens first.
		/// </summary>
		public enum SettingsPage
		{
			System,
			Gameplay,
			Audio,
			Controls,
			Camera
		}
	}
}
