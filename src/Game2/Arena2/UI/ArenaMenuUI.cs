/*
 * Drives the arena menu canvas. It passes take-off and exit button clicks on to the
 * OnTakeOffPressed and OnExitArenaPressed actions, and switches the result texts and the finish
 * dialog on and off. It also fills the summary and objectives readouts from the current mission of
 * ArenaGame.Instance. Button listeners are added in OnEnable and removed in OnDisable, so they
 * only respond while this component is enabled. Both readouts are built as TextMeshPro rich text,
 * with colour and strike tags, in one static StringBuilder shared with BuildObjectiveList.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Falcon.Game2.Arena2.UI
{
    public class ArenaMenuUI : MonoBehaviour
    {
        #region Public Fields

        /// <summary>
        /// Invoked with ?. so no handler needs to be assigned; an unassigned action makes the click
        /// do nothing.
        /// </summary>
        public Action OnTakeOffPressed;      
        public Action OnExitArenaPressed;
        public ArenaTakeoffParams TakeOffParams = new ArenaTakeoffParams();
        #endregion
        #region Unity Events

        [Header("Main")]
        [SerializeField] private Canvas Canvas;
        [SerializeField] private Button TakeOffButton;
        [SerializeField] private Button ExitArenaButton;       
        [Header("Readouts")]
        [SerializeField] private TextMeshProUGUI ObjectivesText;
        [SerializeField] private TextMeshProUGUI SummaryText;
        [SerializeField] private TextMeshProUGUI MissionCompleteText;
        [SerializeField] private TextMeshProUGUI MissionFailText;
        [Header("Arena Complete Dialog")]
        [SerializeField] private GameObject FinishDialog;
        [SerializeField] private TextMeshProUGUI FinishHeader;
        [SerializeField] private TextMeshProUGUI FinishText;      
        [SerializeField] private Button FinishMainMenuButton;
        [SerializeField] private Button FinishContinueFlyingButton;


        private void OnEnable()
        {
            TakeOffButton.onClick.AddListener(() =>
            {
                OnTakeOffPressed?.Invoke();
            });

            ExitArenaButton.onClick.AddListener(() =>
            {
                OnExitArenaPressed?.Invoke();
            });

            // The finish dialog's main-menu button raises the same exit action as ExitArenaButton
            // and then hides the dialog. The continue button only hides the dialog.
            FinishMainMenuButton.onClick.AddListener(() =>
            {
                OnExitArenaPressed?.Invoke();
                FinishDialog.SetActive(false);
            });

            FinishContinueFlyingButton.onClick.AddListener(() =>
            {
                FinishDialog.SetActive(false);
            });
        }

        /// <summary>
        /// RemoveAllListeners removes every listener added at runtime on these buttons, including
        /// any added outside this class.
        /// </summary>
        private void OnDisable()
        {
            TakeOffButton.onClick.RemoveAllListeners();
            ExitArenaButton.onClick.RemoveAllListeners();
            FinishMainMenuButton.onClick.RemoveAllListeners();
            FinishContinueFlyingButton.onClick.RemoveAllListeners();
        }

        public void Show(bool show)
        {
            Canvas.gameObject.SetActive(show);
        }

        public void ShowMissionCompleteText(bool show)
        {
            MissionCompleteText.gameObject.SetActive(show);
        }

        public void ShowMissionFailedText(bool show)
        {
            MissionFailText.gameObject.SetActive(show);
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Set to true to allow the player to take off. Otherwise it says something else
        /// </summary>
        public void EnableSorties(bool canSortie)
        {
            // Returns early when the button already has the requested state, so the label is only
            // rewritten on a change.
            if (TakeOffButton.interactable == canSortie)
                return;

            TakeOffButton.interactable = canSortie;

            if (canSortie)
                TakeOffButton.SetTextTMPro("Start Sortie >>>");
            else
                TakeOffButton.SetTextTMPro("No available pilots");
        }

        public void UpdateSummaryText()
        {
            builder.Clear();
            builder.AppendLine("Mission Summary");
            builder.AppendLine();

            var arenaGame = ArenaGame.Instance;
            var mission = arenaGame.ArenaParams.Mission;
            var homeBase = mission.HomeBase;
            var pilotsAvailable = arenaGame.PilotsAvailable;

            // If no strategic target is registered under the home base's map name, the raw name is
            // shown instead.
            if (!StrategicTarget2.AllLoadedTargetsByMapName.TryGetValue(homeBase, out var target))
                target = null;

            var displayName = target == null ? homeBase : target.DisplayName;

            builder.AppendLine("Homebase >");
            builder.AppendFormat("<color=white>{0}</color>\n", displayName);
            builder.AppendLine("Pilots >");

            // Zero pilots shows a red "None". One to three is shown in amber with two digits, such
            // as "03". Higher counts are white, such as "12".
            if(pilotsAvailable == 0)
                builder.AppendLine($"<color=red>None</color>");
            else if(pilotsAvailable <= 3)
                builder.AppendFormat("<color=#FFB000>{0:D2}</color>\n", pilotsAvailable);
            else
                builder.AppendFormat("<color=white>{0:D2}</color>\n", pilotsAvailable);

            builder.AppendLine("Aircraft >");
            // Only the first entry of PlayerAircraft is shown, so the mission needs at least one
            // player aircraft.
            builder.AppendFormat("<color=white>{0}</color>\n", mission.PlayerAircraft[0]);
            builder.AppendLine("Loadout >");
            builder.AppendFormat("<color=white>{0}</color>\n", arenaGame.SelectedLoadout);
            SummaryText.text = builder.ToString();
        }

       
        /// <summary>
        /// Builds the primary list and then the secondary list into the shared builder. The text is
        /// copied out only after both lists are written.
        /// </summary>
        public void UpdateObjectivesText()
        {
            builder.Clear();
            builder.AppendLine("Objectives");
            builder.AppendLine();

            builder.AppendLine("Primary >");
            BuildObjectiveList(ArenaGame.Instance.ArenaParams.Mission.PrimaryObjectives);
            builder.AppendLine();
            builder.AppendLine("Secondary >");
            BuildObjectiveList(ArenaGame.Instance.ArenaParams.Mission.SecondaryObjectives);
            ObjectivesText.text = builder.ToString();
        }
        /// <summary>
        /// Fills the dialog text, shows the dialog and relabels its continue button with the third
        /// argument.
        /// </summary>
        public void ShowArenaCompleteDialog(string header, string message, string continueViewingMapText)
        {
            FinishText.text = message;
            FinishHeader.text = header;
            FinishDialog.SetActive(true);
            FinishContinueFlyingButton.SetTextTMPro(continueViewingMapText);
        }

        #endregion
        #region Private Methods
        /// <summary>
        /// Shared by every instance. Each update method clears it first and copies it out with
        /// ToString before returning, so no text carries over between calls.
        /// </summary>
        private static StringBuilder builder = new StringBuilder();      

        /// <summary>
        /// Appends one line per objective: its goal, a space, then the target's display name, or
        /// the raw target name when no target is registered under it. Completed objectives are grey
        /// and struck through; the others are white.
        /// </summary>
        private void BuildObjectiveList(List<ArenaObjective> objectiveList)
        {            
            foreach (var objective in objectiveList)
            {
                var complete = ArenaGame.IsObjectiveComplete(objective);
                if (complete)
                    builder.Append("<color=grey><s>");
                else
                    builder.Append("<color=white>");

                builder.Append(objective.Goal);
                builder.Append(" ");

                string displayName;
                if (StrategicTarget2.AllLoadedTargetsByMapName.TryGetValue(objective.Target, out var target))
                    displayName = target.DisplayName;
                else
                    displayName = objective.Target;
                
                builder.Append(displayName);

                if (complete)
                    builder.Append("</s></color>");
                else
                    builder.Append("</color>");

                builder.AppendLine();
            }
        }
        #endregion
    }
}
