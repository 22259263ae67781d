/*
 * Lets the player set up a strike mission: friendly and enemy factions, start distance, target, up
 * to three formations per side and two wings per side. Initialize takes the options object and
 * target list, then pushes every value through the same Set methods the buttons use, so each
 * stored value and its button label change together. Show(true) attaches click handlers that open
 * a selection dialog, await the choice and write it back through those setters, and Show(false)
 * removes them. Because Options is a class reference, edits land in the object passed to
 * Initialize.
 */
using Cysharp.Threading.Tasks;
using Falcon.Factions;
using Falcon.Game2.InstantAction;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Falcon.Game2.UI
{
    public class StrikeUI : MonoBehaviour
    {
        // ----------------------------------
        // Inspector
        // ----------------------------------
        [Header("Buttons")]
        [SerializeField] private Button FriendlyFactionButton = default;
        [SerializeField] private Button DistanceButton = default;
        [SerializeField] private Button Allied1Button = default;
        [SerializeField] private Button Allied2Button = default;

        [Space]
        [SerializeField] private Button EnemyFactionButton = default;
        [SerializeField] private Button TargetButton = default;
        [SerializeField] private Button Enemy1Button = default;
        [SerializeField] private Button Enemy2Button = default;

        [SerializeField] private List<Button> FriendlyFormationButtons = new List<Button>();
        [SerializeField] private List<Button> EnemyFormationButtons = new List<Button>();

        [Header("Selectors")]
        public MultiSelectDialog SelectDialog = default;
        public WingSelectDialog WingSelectDialog = default;

        // ----------------------------------
        // Public Members
        // ----------------------------------
        public QuickMissionOptions Mission = new QuickMissionOptions();
        /// <summary>
        /// Replaced by Initialize; every setter and handler writes into whichever object is current
        /// here.
        /// </summary>
        public StrikeOptions Options { get; private set; } = new StrikeOptions();

        // ----------------------------------
        // Public Methods
        // ----------------------------------
        public void Show(bool show)
        {
            // Each Show(true) adds another set of handlers, so Show(false) is needed between shows
            // to keep one handler per button.
            if (show)
                RegisterButtons();
            else
                UnregisterButtons();

            gameObject.SetActive(show);
        }

        /// <summary>
        /// targetOptions must hold at least one entry, since the first becomes the selected target.
        /// Both formation arrays in the options and both button lists need at least three entries
        /// for the loops below.
        /// </summary>
        public void Initialize(
            QuickMissionOptions missionOptions,
            StrikeOptions assaultOptions,
            List<StrikeData> targetOptions)
        {
            Mission = missionOptions;
            Options = assaultOptions;

            // Factions are set before formations because the formation setters look up display
            // names on the current Blufor and Redfor.
            SetFriendlyFaction(Options.Blufor.Name);
            SetEnemyFaction(Options.Redfor.Name);

            AvailableTargets = targetOptions;
            SetStartDistance(Options.StartDistanceMiles);
            SetTarget(AvailableTargets[0]);

            for (int i = 0; i < 3; ++i)
                SetFriendlyFormation(i, Options.FriendlyFormations[i]);

            for (int i = 0; i < 3; ++i)
                SetEnemyFormation(i, Options.EnemyFormations[i]);

            UpdateWingButtonText(Allied1Button, Options.AlliedWing1);
            UpdateWingButtonText(Allied2Button, Options.AlliedWing2);

            UpdateWingButtonText(Enemy1Button, Options.EnemyWing1);
            UpdateWingButtonText(Enemy2Button, Options.EnemyWing2);
        }

        /// <summary>
        /// Choosing a target resets both sides to show three formation buttons.
        /// </summary>
        public void SetTarget(StrikeData target)
        {
            Options.Target = target;
            TargetButton.SetTextTMPro(target.DisplayName);
            SetVisibilityOfFriendlyFormations(3);
            SetVisibilityOfEnemyFormations(3);
        }

        /// <summary>
        /// Buttons whose index is below maxVisible are shown and the rest hidden; with four buttons
        /// and maxVisible 3, indices 0 to 2 show and 3 hides.
        /// </summary>
        public void SetVisibilityOfFriendlyFormations(int maxVisible)
        {
            for (int i = 0; i < FriendlyFormationButtons.Count; ++i)
                FriendlyFormationButtons[i].gameObject.SetActive(i < maxVisible);
        }

        public void SetVisibilityOfEnemyFormations(int maxVisible)
        {
            for (int i = 0; i < EnemyFormationButtons.Count; ++i)
                EnemyFormationButtons[i].gameObject.SetActive(i < maxVisible);
        }

        /// <summary>
        /// Replaces the faction object by looking it up by name; the stored formation names are
        /// left unchanged.
        /// </summary>
        public void SetFriendlyFaction(string factionName)
        {
            Options.Blufor = FactionLoader.GetFactionByName(factionName);
            FriendlyFactionButton.SetTextTMPro(Options.Blufor.DisplayName);
        }

        public void SetEnemyFaction(string factionName)
        {
            Options.Redfor = FactionLoader.GetFactionByName(factionName);
            EnemyFactionButton.SetTextTMPro(Options.Redfor.DisplayName);
        }

        /// <summary>
        /// Falls back to the label "None" when the faction gives an empty display name for the
        /// stored formation.
        /// </summary>
        public void SetFriendlyFormation(int index, string formationName)
        {
            Options.FriendlyFormations[index] = formationName;
            var displayName = Options.Blufor.GetFormationDisplayName(formationName);
            FriendlyFormationButtons[index].SetTextTMPro(displayName.Length > 0 ? displayName : "None");
        }

        public void SetEnemyFormation(int index, string formationName)
        {
            Options.EnemyFormations[index] = formationName;
            var displayName = Options.Redfor.GetFormationDisplayName(formationName);
            EnemyFormationButtons[index].SetTextTMPro(displayName.Length > 0 ? displayName : "None");
        }

        /// <summary>
        /// Labels round to whole miles, so 20 shows as "20 miles" and 1 as "1 miles".
        /// </summary>
        public void SetStartDistance(float miles)
        {
            Options.StartDistanceMiles = miles;
            DistanceButton.SetTextTMPro($"{Options.StartDistanceMiles:0.} miles");
        }

        // ----------------------------------
        // Private Members
        // ----------------------------------
        private List<StrikeData> AvailableTargets = new List<StrikeData>();

        // ----------------------------------
        // Private Methods
        // ----------------------------------
        private void RegisterButtons()
        {
            DistanceButton.onClick.AddListener(async () => {
                // Labels map to mile values; the dialog preselects the current distance and
                // returns the chosen float, which goes straight into SetStartDistance.
                var options = new Dictionary<string, float>() {
                    { "1 miles", 1f },
                    { "3 miles", 3f },
                    { "5 miles", 5f },
                    { "10 miles", 10f },
                    { "20 miles", 20f }
                };
                var distIndex = await SelectDialog.ShowSelectionDialog("Distance", options, Options.StartDistanceMiles);
                SetStartDistance(distIndex);
            });

            TargetButton.onClick.AddListener(async () =>
            {
                // Targets are keyed by display name, so two targets sharing a display name would
                // make Add throw.
                var options = new Dictionary<string, StrikeData>();
                foreach (var target in AvailableTargets)
                    options.Add(target.DisplayName, target);

                var targetIndex = await SelectDialog.ShowSelectionDialog("Target", options, Options.Target);
                SetTarget(targetIndex);
            });

            FriendlyFactionButton.onClick.AddListener(async () =>
            {
                // Remembered so the formations are cleared only when the faction actually changes.
                var oldFaction = Options.Blufor.Name;

                var options = new Dictionary<string, string>();
                // Only visible factions are offered, keyed by display name, and the dialog returns
                // the internal name.
                foreach (var faction in FactionLoader.Factions)
                {
                    if (faction.IsVisible)
                        options.Add(faction.DisplayName, faction.Name);
                }

                var factionIndex = await SelectDialog.ShowSelectionDialog("Faction", options, Options.Blufor.Name);
                // Formation names come from each faction's own FormationsByName, so names chosen
                // under the old faction are cleared before the new one is applied.
                if (factionIndex != oldFaction)
                {
                    SetFriendlyFormation(0, "");
                    SetFriendlyFormation(1, "");
                    SetFriendlyFormation(2, "");
                }

                SetFriendlyFaction(factionIndex);
            });

            EnemyFactionButton.onClick.AddListener(async () =>
            {
                var oldFaction = Options.Redfor.Name;

                var options = new Dictionary<string, string>();
                foreach (var faction in FactionLoader.Factions)
                {
                    if (faction.IsVisible)
                        options.Add(faction.DisplayName, faction.Name);
                }

                // Same flow as the friendly faction button, applied to Redfor and the enemy
                // formations.
                var factionName = await SelectDialog.ShowSelectionDialog("Faction", options, Options.Redfor.Name);
                if (factionName != oldFaction)
                {
                    SetEnemyFormation(0, "");
                    SetEnemyFormation(1, "");
                    SetEnemyFormation(2, "");
                }

                SetEnemyFaction(factionName);
            });

            // Each of the first three formation buttons edits its own slot and reads Blufor at
            // click time, so a faction change is picked up.
            FriendlyFormationButtons[0].onClick.AddListener(async () => { var f = await RunFormationSelectorButton(Options.Blufor, Options.FriendlyFormations[0]); SetFriendlyFormation(0, f); });
            FriendlyFormationButtons[1].onClick.AddListener(async () => { var f = await RunFormationSelectorButton(Options.Blufor, Options.FriendlyFormations[1]); SetFriendlyFormation(1, f); });
            FriendlyFormationButtons[2].onClick.AddListener(async () => { var f = await RunFormationSelectorButton(Options.Blufor, Options.FriendlyFormations[2]); SetFriendlyFormation(2, f); });

            EnemyFormationButtons[0].onClick.AddListener(async () => { var f = await RunFormationSelectorButton(Options.Redfor, Options.EnemyFormations[0]); SetEnemyFormation(0, f); });
            EnemyFormationButtons[1].onClick.AddListener(async () => { var f = await RunFormationSelectorButton(Options.Redfor, Options.EnemyFormations[1]); SetEnemyFormation(1, f); });
            EnemyFormationButtons[2].onClick.AddListener(async () => { var f = await RunFormationSelectorButton(Options.Redfor, Options.EnemyFormations[2]); SetEnemyFormation(2, f); });
            
            // UpdateWing refreshes the button text; the returned wing is stored back here because
            // the method gets the old wing only as an argument.
            Allied1Button.onClick.AddListener(async () =>
            {
                var wing = await UpdateWing(Allied1Button, Options.AlliedWing1);
                Options.AlliedWing1 = wing;
            });

            Allied2Button.onClick.AddListener(async () =>
            {
                var wing = await UpdateWing(Allied2Button, Options.AlliedWing2);
                Options.AlliedWing2 = wing;
            });

            Enemy1Button.onClick.AddListener(async () =>
            {
                var wing = await UpdateWing(Enemy1Button, Options.EnemyWing1);
                Options.EnemyWing1 = wing;
            });

            Enemy2Button.onClick.AddListener(async () =>
            {
                var wing = await UpdateWing(Enemy2Button, Options.EnemyWing2);
                Options.EnemyWing2 = wing;
            });
        }

        /// <summary>
        /// Offers "None", mapped to an empty name, ahead of every formation of the given faction,
        /// keyed by display name; a formation whose display name is also "None" would make Add
        /// throw.
        /// </summary>
        private async UniTask<string> RunFormationSelectorButton(Falcon.Factions.JFaction faction, string currentFormation)
        {
            var options =
                new Dictionary<string, string>() {
                    { "None", "" }
                };

            foreach (var formation in faction.FormationsByName)
                options.Add(formation.Value.DisplayName, formation.Key);

            return await SelectDialog.ShowSelectionDialog("Formation", options, currentFormation);
        }

        /// <summary>
        /// Reassigning the parameter does not change the caller's field, which is why callers
        /// assign the returned wing themselves.
        /// </summary>
        private async UniTask<QuickMissionWing> UpdateWing(Button button, QuickMissionWing wing)
        {
            wing = await WingSelectDialog.ShowWingDialog(wing);
            UpdateWingButtonText(button, wing);

            return wing;
        }

        private void UpdateWingButtonText(Button button, QuickMissionWing wing)
        {
            // The label reads count, skill and the database display name of the unit, so a Count
            // of 2 gives a label starting "2 ".
            var buttonText = $"{wing.Count} {wing.Skill.ToString()} {Database.DatabaseLoader.GetDisplayName(wing.UnitName)}";
            button.SetTextTMPro(buttonText);
        }

        /// <summary>
        /// Clears every button in both formation lists, not just the first three that get handlers.
        /// </summary>
        private void UnregisterButtons()
        {
            DistanceButton.onClick.RemoveAllListeners();
            TargetButton.onClick.RemoveAllListeners();
            FriendlyFactionButton.onClick.RemoveAllListeners();
            EnemyFactionButton.onClick.RemoveAllListeners();

            for (int i = 0; i < FriendlyFormationButtons.Count; ++i)
                FriendlyFormationButtons[i].onClick.RemoveAllListeners();

            for (int i = 0; i < EnemyFormationButtons.Count; ++i)
                EnemyFormationButtons[i].onClick.RemoveAllListeners();

            Allied1Button.onClick.RemoveAllListeners();
            Allied2Button.onClick.RemoveAllListeners();
            Enemy1Button.onClick.RemoveAllListeners();
            Enemy2Button.onClick.RemoveAllListeners();
        }
    }
}
