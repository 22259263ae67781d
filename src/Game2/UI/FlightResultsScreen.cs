/*
 * Builds rich-text result summaries for the arena, strike, dogfight and free-flight modes and
 * shows them in a panel until the confirm button is pressed. Each Show method fills a shared
 * StringBuilder with mode-specific lines plus the common flight time and pilot/aircraft sections,
 * copies it into the results textbox, stores the flight results, then opens page 0 of the kill-log
 * box. The same builder is then cleared and reused for the kill-log text, so the results text must
 * be assigned before SetInfoBoxPage runs. The next and previous buttons cycle through three
 * kill-log pages (player, ally, enemy) using the stored results.
 */
using System;
using System.Text;
using Cysharp.Threading.Tasks;
using Falcon.Game2.Arena2;
using Falcon.Targeting;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Falcon.Game2.UI
{
    public class FlightResultsScreen : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] private GameObject        UIParent;
        [SerializeField] private Button            ConfirmButton;
        [Space]
        [SerializeField] private Button            NextPageButton;
        [SerializeField] private Button            PreviousPageButton;
        [SerializeField] private TextMeshProUGUI   PageCounterText;
        [SerializeField] private TextMeshProUGUI   ResultsTextbox;
        [SerializeField] private TextMeshProUGUI   InfoTextBox;

        /// <summary>
        /// One builder is shared by every instance and reused for both textboxes; each use copies
        /// it out with ToString before it is cleared for the next text.
        /// </summary>
        private static StringBuilder stringBuilder = new StringBuilder();

        /// <summary>
        /// Set by each Show method before SetInfoBoxPage, which reads its KillLogs; the page
        /// buttons read it again later, so it must hold results before they are clicked.
        /// </summary>
        private FlightResults  LastResults;
        /// <summary>
        /// Current kill-log page, kept in the range 0 to 2 by the next and previous handlers.
        /// </summary>
        private int            pageNumber = 0;

        // Lifecycle

        private void OnEnable()
        {
            // Subscribing here and unsubscribing in OnDisable keeps exactly one handler per button
            // across repeated enable and disable cycles.
            NextPageButton.onClick.AddListener(SelectNextPage);
            PreviousPageButton.onClick.AddListener(SelectPreviousPage);
        }

        private void OnDisable()
        {
            NextPageButton.onClick.RemoveListener(SelectNextPage);
            PreviousPageButton.onClick.RemoveListener(SelectPreviousPage);
        }

        // Public methods

        public async UniTask ShowArenaFlightResults(ArenaFlightResults results)
        {
            bool isFinished = false;
            // The lambda captures the local flag, which the WaitUntil below polls; this listener
            // is removed by RemoveAllListeners once the wait ends.
            ConfirmButton.onClick.AddListener(() => isFinished = true);

            stringBuilder.Clear();
            stringBuilder.AppendLine($"<size=36><b>Results - Arena Flight</b></size>");
            stringBuilder.AppendLine();

            WriteFlightTime(results.Flight, stringBuilder);
            WritePilotAircraftStatus(results.Flight, stringBuilder);

            // Remaining pilots
            stringBuilder.AppendLine($"Pilots Remaining >");
            // Zero shows a red "None", one to four shows an amber two-digit count such as 3 as
            // "03", and five or more shows the count in white.
            if (results.PilotsRemaining == 0)
            {
                stringBuilder.AppendLine($"  <color=red>None</color>");
            }
            else if (results.PilotsRemaining < 5)
            {
                stringBuilder.AppendFormat("  <color=#FFB000>{0:D2}</color>\n", results.PilotsRemaining);
            }
            else
            {
                stringBuilder.AppendFormat("  <color=white>{0:D2}</color>\n", results.PilotsRemaining);
            }

            stringBuilder.AppendLine();

            // Captured targets
            stringBuilder.AppendLine($"Targets Captured >");
            // Each captured target is written on its own line through its string form; an empty
            // list prints "None".
            if (results.CapturedTargets.Count == 0)
            {
                stringBuilder.AppendLine($"  <color=white>None</color>");
            }
            else
            {
                foreach (var target in results.CapturedTargets)
                {
                    stringBuilder.AppendFormat("  <color=white>{0}</color>\n", target);
                }
            }

            stringBuilder.AppendLine();

            // Lost targets
            stringBuilder.AppendLine($"Targets Lost >");
            if (results.LostTargets.Count == 0)
            {
                stringBuilder.AppendLine($"  <color=white>None</color>");
            }
            else
            {
                foreach (var target in results.LostTargets)
                {
                    stringBuilder.AppendFormat("  <color=white>{0}</color>\n", target);
                }
            }

            stringBuilder.AppendLine();

            // The difference picks the situation label and the sum is the denominator of the base
            // share; for 6 blue and 4 red, diff is 2 (Advantage) and total is 10.
            int diff    = results.BlueTargets - results.RedTargets;
            int total   = results.BlueTargets + results.RedTargets;

            stringBuilder.AppendLine($"Campaign Status >");

            if (diff > 0)
            {
                stringBuilder.AppendLine($"  Situation: Advantage");
            }
            else if (diff == 0)
            {
                stringBuilder.AppendLine($"  Situation: <color=white>Neutral</color>");
            }
            else
            {
                stringBuilder.AppendLine($"  Situation: <color=red>Disadvantage</color>");
            }

            // The "0." format rounds the percentage to a whole number, so 6 of 10 bases prints
            // "Bases: 6/10 (60%)".
            stringBuilder.AppendFormat(
                    $"  <color=white>Bases: {results.BlueTargets}/{total} ({(float)results.BlueTargets / total * 100:0.}%)</color>");

            // The text is copied out of the builder here because SetInfoBoxPage below clears and
            // rewrites the same builder.
            ResultsTextbox.text = stringBuilder.ToString();
            ResultsTextbox.RevealTextWithDelay(10).Forget();
            LastResults = results.Flight;
            // Every Show method starts the info box on the player kill page regardless of the page
            // that was open before.
            SetInfoBoxPage(0);

            UIParent.SetActive(true);

            // Polls the flag once per Update; the token is tied to this component's destruction,
            // so destroying the screen cancels the wait.
            await UniTask.WaitUntil(() => isFinished, PlayerLoopTiming.Update, this.GetCancellationTokenOnDestroy());

            UIParent.SetActive(false);
            // This removes every listener on the confirm button, including the flag-setting lambda
            // added above, so the next Show call starts with only its own.
            ConfirmButton.onClick.RemoveAllListeners();
        }

        public async UniTask ShowStrikeResults(InstantActionResults results)
        {
            bool isFinished = false;
            ConfirmButton.onClick.AddListener(() => isFinished = true);

            stringBuilder.Clear();
            stringBuilder.AppendLine($"<size=36><b>Results - Strike</b></size>");
            stringBuilder.AppendLine();

            // Mission results
            stringBuilder.AppendLine($"Mission >");
            // The success label is chosen before formatting and inserted as argument 0, followed
            // by destroyed and total target counts, for example "3/5 targets destroyed".
            stringBuilder.AppendFormat("  <color=white>{0}\n  {1}/{2} targets destroyed</color>\n",
                results.Strike.Successful ? $"<color=yellow>Success</color>" : $"<color=red>Failed</color>",
                results.Strike.DestroyedTargets,
                results.Strike.TotalTargets);
            stringBuilder.AppendLine();

            WriteFlightTime(results.Flight, stringBuilder);
            WritePilotAircraftStatus(results.Flight, stringBuilder);

            ResultsTextbox.text = stringBuilder.ToString();
            ResultsTextbox.RevealTextWithDelay(10).Forget();
            LastResults = results.Flight;
            SetInfoBoxPage(0);

            UIParent.SetActive(true);

            await UniTask.WaitUntil(() => isFinished, PlayerLoopTiming.Update, this.GetCancellationTokenOnDestroy());

            UIParent.SetActive(false);
            ConfirmButton.onClick.RemoveAllListeners();
        }

        public async UniTask ShowDogfightResults(InstantActionResults results)
        {
            bool isFinished = false;
            ConfirmButton.onClick.AddListener(() => isFinished = true);

            stringBuilder.Clear();
            stringBuilder.AppendLine($"<size=36><b>Results - Dogfight</b></size>");
            stringBuilder.AppendLine();

            // Mission results
            stringBuilder.AppendLine($"Mission >");
            // Same layout as the strike mission block but reads the dogfight results and labels
            // the counts as flights.
            stringBuilder.AppendFormat("  <color=white>{0}\n  {1}/{2} flights destroyed</color>\n",
                results.Dogfight.Successful ? $"<color=yellow>Success</color>" : $"<color=red>Failed</color>",
                results.Dogfight.DestroyedTargets,
                results.Dogfight.TotalTargets);
            stringBuilder.AppendLine();

            WriteFlightTime(results.Flight, stringBuilder);
            WritePilotAircraftStatus(results.Flight, stringBuilder);

            ResultsTextbox.text = stringBuilder.ToString();
            ResultsTextbox.RevealTextWithDelay(10).Forget();
            LastResults = results.Flight;
            SetInfoBoxPage(0);

            UIParent.SetActive(true);

            await UniTask.WaitUntil(() => isFinished, PlayerLoopTiming.Update, this.GetCancellationTokenOnDestroy());

            UIParent.SetActive(false);
            ConfirmButton.onClick.RemoveAllListeners();
        }

        public async UniTask ShowFreeflightResults(InstantActionResults results)
        {
            bool isFinished = false;
            ConfirmButton.onClick.AddListener(() => isFinished = true);

            stringBuilder.Clear();
            stringBuilder.AppendLine($"<size=36><b>Results - Free Flight</b></size>");
            stringBuilder.AppendLine();

            // Free flight has no mission section, so only the shared flight time and status
            // sections follow the title.
            WriteFlightTime(results.Flight, stringBuilder);
            WritePilotAircraftStatus(results.Flight, stringBuilder);

            ResultsTextbox.text = stringBuilder.ToString();
            ResultsTextbox.RevealTextWithDelay(10).Forget();
            LastResults = results.Flight;
            SetInfoBoxPage(0);

            UIParent.SetActive(true);

            await UniTask.WaitUntil(() => isFinished, PlayerLoopTiming.Update, this.GetCancellationTokenOnDestroy());

            UIParent.SetActive(false);
            ConfirmButton.onClick.RemoveAllListeners();
        }

        // Private methods

        private static void WritePilotAircraftStatus(FlightResults results, StringBuilder builder)
        {
            builder.AppendLine($"Pilot Status >");
            // The pilot line depends only on whether the player was killed.
            if (results.IsPlayerKilled)
            {
                builder.AppendFormat($"  <color=red>Killed in Action</color>\n");
            }
            else
            {
                builder.AppendFormat($"  <color=white>Okay</color>\n");
            }

            builder.AppendLine();

            builder.AppendLine($"Aircraft Status >");
            // A lost aircraft is reported as destroyed even if it is also flagged damaged, because
            // the lost check comes first.
            if (results.IsAircraftLost)
            {
                builder.AppendFormat($"  <color=red>Destroyed</color>\n");
            }
            else if (results.IsAircraftDamaged)
            {
                builder.AppendFormat($"  <color=yellow>Damaged</color>\n");
            }
            else
            {
                builder.AppendFormat($"  <color=white>Okay</color>\n");
            }

            builder.AppendLine();
        }

        private static void WriteFlightTime(FlightResults results, StringBuilder builder)
        {
            builder.AppendLine($"Flight Time >");

            // Minutes and seconds are padded to two digits and milliseconds to three, so 1 minute,
            // 5 seconds and 42 milliseconds prints "01:05:042".
            var time    = results.FlightTime;
            builder.AppendFormat("  <color=white>{0:00}:{1:00}:{2:000}</color>\n", time.Minutes, time.Seconds, time.Milliseconds);
            builder.AppendLine();
        }

        /// <summary>
        /// Clears the builder and writes per-type destroyed counts grouped into air, air-defence
        /// and ground/sea blocks, followed by the log's total.
        /// </summary>
        private static void WriteKillLog(KillLog log, StringBuilder builder)
        {
            builder.Clear();
            builder.AppendLine($"Destroyed >");

            // The white colour tag opened on this line stays open across all the count lines and
            // is closed after the total.
            builder.AppendFormat($"  <color=white>Fighters: {log.GetDestroyedTypeCount(TargetType.Fighter)}\n");
            builder.AppendFormat($"  Attackers: {log.GetDestroyedTypeCount(TargetType.Attacker)}\n");
            builder.AppendFormat($"  Bombers: {log.GetDestroyedTypeCount(TargetType.Bomber)}\n");
            builder.AppendFormat($"  Rotary: {log.GetDestroyedTypeCount(TargetType.Rotary)}\n");
            builder.AppendLine();

            builder.AppendFormat($"  SAM: {log.GetDestroyedTypeCount(TargetType.SAM)}\n");
            builder.AppendFormat($"  AAA: {log.GetDestroyedTypeCount(TargetType.AAA)}\n\n");
            builder.AppendFormat($"  Radars: {log.GetDestroyedTypeCount(TargetType.Radar)}\n");
            builder.AppendLine();

            builder.AppendFormat($"  Armor: {log.GetDestroyedTypeCount(TargetType.Armor)}\n");
            builder.AppendFormat($"  Vehicles: {log.GetDestroyedTypeCount(TargetType.Vehicle)}\n");
            builder.AppendFormat($"  Structures: {log.GetDestroyedTypeCount(TargetType.Structure)}\n");
            builder.AppendFormat($"  Ships: {log.GetDestroyedTypeCount(TargetType.Ship)}\n");
            builder.AppendLine();

            builder.AppendFormat($"  Total: {log.GetTotal()}</color>");
        }

        /// <summary>
        /// Chooses the kill log for the page (0 player, 1 ally, 2 enemy) from LastResults, writes
        /// it into the shared builder, and updates the counter label before copying the text into
        /// the info box.
        /// </summary>
        private void SetInfoBoxPage(int page)
        {
            pageNumber = page;
            switch (pageNumber)
            {
                case 0:
                    WriteKillLog(LastResults.KillLogs[FlightResults.KillLogOwner.Player], stringBuilder);
                    PageCounterText.text = "Player Kills (1/3)";
                    break;
                case 1:
                    WriteKillLog(LastResults.KillLogs[FlightResults.KillLogOwner.Ally], stringBuilder);
                    PageCounterText.text = "Ally Kills (2/3)";
                    break;
                case 2:
                    WriteKillLog(LastResults.KillLogs[FlightResults.KillLogOwner.Enemy], stringBuilder);
                    PageCounterText.text = "Enemy Kills (3/3)";
                    break;
            }

            InfoTextBox.text = stringBuilder.ToString();
            InfoTextBox.RevealTextWithDelay(10).Forget();
        }

        private void SelectNextPage()
        {
            // Wraps forward through the three pages, so page 2 becomes (2 + 1) % 3 = 0.
            pageNumber = (pageNumber + 1) % 3;
            SetInfoBoxPage(pageNumber);
        }

        private void SelectPreviousPage()
        {
            // Stepping back from the first page wraps to the last page, 2, instead of going
            // negative.
            if (pageNumber == 0)
                pageNumber = 2;
            else
                pageNumber--;

            SetInfoBoxPage(pageNumber);
        }
    }
}
