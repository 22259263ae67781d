/*
 * Modal picker for a QuickMissionWing's aircraft type, count and pilot skill. ShowWingDialog
 * copies the incoming wing and fills the option list from the fixed-wing database entries. It then
 * renders the first page, wires the buttons and waits until Confirm or Cancel is pressed. The
 * button listeners only change ConfiguredWing or the page. Update repositions the indicators every
 * frame from ConfiguredWing's current state, so indicators and data cannot drift apart. After the
 * dialog closes, every runtime listener is removed, so each call starts with a clean set.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Falcon.Database;
using Falcon.Game2.InstantAction;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Falcon.Game2.UI
{
	public class WingSelectDialog : MonoBehaviour
	{
		[Header("Count Buttons")]
		[SerializeField] private Transform CountIndicator;
		[SerializeField] private Button Count0Button;
		[SerializeField] private Button Count1Button;
		[SerializeField] private Button Count2Button;
		[SerializeField] private Button Count3Button;
		[SerializeField] private Button Count4Button;

		[Header("Skill Buttons")]
		[SerializeField] private Transform SkillIndicator;
		[SerializeField] private Button SkillRookieButton;
		[SerializeField] private Button SkillAverageButton;
		[SerializeField] private Button SkillVeteranButton;
		[SerializeField] private Button SkillAceButton;

		[Header("Page Selector")]
		[SerializeField] private int AircraftPerPage;
		[SerializeField] private Button PreviousPageButton;
		[SerializeField] private TextMeshProUGUI PageCounter;
		[SerializeField] private Button NextPageButton;
		public int SelectedPage { get; private set; }
		/// <summary>
		/// Ceiling division with a floor of one page. For example, 10 options at 4 per page gives
		/// (10 + 3) / 4 = 3 pages, and an empty list still reports 1.
		/// </summary>
		public int TotalNumberOfPages => Mathf.Max(1, (selectableOptions.Count + AircraftPerPage - 1) / AircraftPerPage);

		[Header("Control Buttons")]
		[SerializeField] private Button ConfirmButton;
		[SerializeField] private Button CancelButton;

		[Header("Aircraft Selection")]
		public QuickMissionWing ConfiguredWing = new("F5E", 1);
		[SerializeField] private Button AircraftButtonPrefab;
		[SerializeField] private Transform AircraftIndicator;
		[SerializeField] private Transform ListParent;
		private Button SelectedAircraftButton;
		private List<Button> listButtons = new();
		private List<string> selectableOptions = new();
		[SerializeField] private TextMeshProUGUI Description;

		public bool IsFinished { get; private set; }
		public bool WasNewOptionSelected { get; private set; }

		/// <summary>
		/// Counts outside 0–4 and skills outside the four cases match no branch, so that indicator
		/// stays where it last was.
		/// </summary>
		private void Update()
		{
			switch (ConfiguredWing.Skill)
			{
				case UniversalAircraft.PilotSkill.Ace: SkillIndicator.position = SkillAceButton.transform.position; break;
				case UniversalAircraft.PilotSkill.Average: SkillIndicator.position = SkillAverageButton.transform.position; break;
				case UniversalAircraft.PilotSkill.Rookie: SkillIndicator.position = SkillRookieButton.transform.position; break;
				case UniversalAircraft.PilotSkill.Veteran: SkillIndicator.position = SkillVeteranButton.transform.position; break;
			}

			switch (ConfiguredWing.Count)
			{
				case 0: CountIndicator.position = Count0Button.transform.position; break;
				case 1: CountIndicator.position = Count1Button.transform.position; break;
				case 2: CountIndicator.position = Count2Button.transform.position; break;
				case 3: CountIndicator.position = Count3Button.transform.position; break;
				case 4: CountIndicator.position = Count4Button.transform.position; break;
			}

			// SelectedAircraftButton is only set when the configured unit appears on the shown
			// page. After a page change its old button has been destroyed, and Unity's null
			// comparison then treats it as null, so the indicator is hidden.
			if (SelectedAircraftButton != null)
			{
				AircraftIndicator.gameObject.SetActive(true);
				AircraftIndicator.transform.position = SelectedAircraftButton.transform.position;
				return;
			}

			AircraftIndicator.gameObject.SetActive(false);
		}

		private string GetDescriptionTextForEntry(string entry) => $"<color=white><b>{DatabaseLoader.GetDisplayName(entry)}</b></color>\n" +
			                                                        $"{DatabaseLoader.GetDescription(entry)}";

		/// <summary>
		/// Rebuilds the list for one page, destroying the previous page's buttons and instantiating
		/// one per entry in range. For example, page index 2 with 4 per page and 10 options covers
		/// indices 8 to 9 and shows "03/03".
		/// </summary>
		private void ShowPageOfEntries(int pageNumber)
		{
			void AddListing(string entry)
			{
				Button entryButton = Instantiate(AircraftButtonPrefab, ListParent);
				entryButton.SetTextTMPro(DatabaseLoader.GetDisplayName(entry));

				if (entry == ConfiguredWing.UnitName)
					SelectedAircraftButton = entryButton;

				// Clicking an entry selects it, writes its name into the working wing, refreshes
				// the description and sets IsFinished. The dialog itself still waits for Confirm
				// or Cancel.
				entryButton.onClick.AddListener(() =>
				{
					SelectedAircraftButton = entryButton;
					ConfiguredWing.UnitName = entry;
					Description.text = GetDescriptionTextForEntry(entry);
					IsFinished = true;
				});

				// Tracked here so ClearListing can destroy these instances on the next page
				// change. Their click listeners go away with them.
				listButtons.Add(entryButton);
			}

			void ClearListing()
			{
				foreach (Button button in listButtons)
					Destroy(button.gameObject);

				listButtons.Clear();
			}

			void SetPageNumbers(int current, int total)
			{
				PageCounter.text = $"{current:00}/{total:00}";
			}

			ClearListing();

			int startIndex = pageNumber * AircraftPerPage;
			int endIndex = Mathf.Min(startIndex + AircraftPerPage, selectableOptions.Count);

			for (int i = startIndex; i < endIndex; i++)
				AddListing(selectableOptions[i]);

			SetPageNumbers(pageNumber + 1, TotalNumberOfPages);
		}

		/// <summary>
		/// Awaits the user's choice. Cancel returns the very defaultWing object passed in, and
		/// Confirm returns the edited copy.
		/// </summary>
		public async UniTask<QuickMissionWing> ShowWingDialog(QuickMissionWing defaultWing)
		{
			ConfiguredWing = new(defaultWing);

			bool isConfirmed = false;
			bool isCancelled = false;
			// The option list is rebuilt on every open, so it follows the current database
			// contents.
			selectableOptions.Clear();

			foreach (DatabaseEntry entry in DatabaseLoader.EntriesByCategory[DatabaseCategory.FixedWing])
				selectableOptions.Add(entry.Name);

			// Shows the incoming unit's description before any entry is clicked.
			Description.text = GetDescriptionTextForEntry(ConfiguredWing.UnitName);

			SelectedPage = 0;
			ShowPageOfEntries(0);
			RegisterButtons();
			// Confirm and Cancel set local flags captured by these lambdas. UnregisterButtons
			// clears them along with the rest.
			ConfirmButton.onClick.AddListener(() => isConfirmed = true);
			CancelButton.onClick.AddListener(() => isCancelled = true);

			gameObject.SetActive(true);

			// Polls the flags each frame. Destroying the dialog cancels the wait, so the lines
			// after it do not run.
			await UniTask.WaitUntil(() => isConfirmed || isCancelled, cancellationToken: this.GetCancellationTokenOnDestroy());

			gameObject.SetActive(false);
			UnregisterButtons();
			return isCancelled ? defaultWing : ConfiguredWing;
		}

		/// <summary>
		/// Without the matching UnregisterButtons call, each new ShowWingDialog would stack a
		/// second copy of every listener.
		/// </summary>
		private void RegisterButtons()
		{
			NextPageButton.onClick.AddListener(() =>
				{
					SelectedPage += 1;
					// The clamp makes Next on the last page a no-op that just re-renders it. For
					// example, with 3 pages, index 2 becomes 3 and is clamped back to 2.
					SelectedPage = Mathf.Clamp(SelectedPage, 0, TotalNumberOfPages - 1);
					ShowPageOfEntries(SelectedPage);
				});
			PreviousPageButton.onClick.AddListener(() =>
				{
					SelectedPage -= 1;
					SelectedPage = Mathf.Clamp(SelectedPage, 0, TotalNumberOfPages - 1);
					ShowPageOfEntries(SelectedPage);
				});
			
			Count0Button.onClick.AddListener(() => { ConfiguredWing.Count = 0; });
			Count1Button.onClick.AddListener(() => { ConfiguredWing.Count = 1; });
			Count2Button.onClick.AddListener(() => { ConfiguredWing.Count = 2; });
			Count3Button.onClick.AddListener(() => { ConfiguredWing.Count = 3; });
			Count4Button.onClick.AddListener(() => { ConfiguredWing.Count = 4; });
			
			SkillRookieButton.onClick.AddListener(() => { ConfiguredWing.Skill = UniversalAircraft.PilotSkill.Rookie; });
			SkillAverageButton.onClick.AddListener(() => { ConfiguredWing.Skill = UniversalAircraft.PilotSkill.Average; });
			SkillVeteranButton.onClick.AddListener(() => { ConfiguredWing.Skill = UniversalAircraft.PilotSkill.Veteran; });
			SkillAceButton.onClick.AddListener(() => { ConfiguredWing.Skill = UniversalAircraft.PilotSkill.Ace; });
		}

		/// <summary>
		/// RemoveAllListeners clears only listeners added from code, so any listeners set up in the
		/// Inspector stay in place.
		/// </summary>
		private void UnregisterButtons()
		{
			NextPageButton.onClick.RemoveAllListeners();
			PreviousPageButton.onClick.RemoveAllListeners();
			
			Count0Button.onClick.RemoveAllListeners();
			Count1Button.onClick.RemoveAllListeners();
			Count2Button.onClick.RemoveAllListeners();
			Count3Button.onClick.RemoveAllListeners();
			Count4Button.onClick.RemoveAllListeners();

			SkillRookieButton.onClick.RemoveAllListeners();
			SkillAverageButton.onClick.RemoveAllListeners();
			SkillVeteranButton.onClick.RemoveAllListeners();
			SkillAceButton.onClick.RemoveAllListeners();
			
			ConfirmButton.onClick.RemoveAllListeners();
			CancelButton.onClick.RemoveAllListeners();
		}
	}
}
