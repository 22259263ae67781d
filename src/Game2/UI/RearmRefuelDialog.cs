/*
 * Shows a pause panel for the player's aircraft and waits until the player resumes or ends the
 * sortie, then returns that choice with the chosen loadout name. RunLoadoutSelector adds click
 * handlers that all close over one local result, shows the panel, and polls until its Action
 * leaves Waiting. It then hides the panel and removes the handlers. The rearm and loadout buttons
 * reload the aircraft's gun and stores at once, and each refresh goes through UpdateStatsText,
 * which rebuilds the stats text from one reused StringBuilder.
 */
using Falcon.UniversalAircraft;
using Cysharp.Threading.Tasks;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Text;
using Falcon.Stores;

namespace Falcon.Game2.UI
{
    public class RearmRefuelDialog : MonoBehaviour
    {
        /// <summary>
        /// Waiting is only the starting state; the wait in RunLoadoutSelector ends as soon as a
        /// handler sets Resume or EndSortie.
        /// </summary>
        public enum Action
        {
            Waiting,
            Resume,
            EndSortie
        }

        public struct RearmResult
        {
            public Action Action;
            public string Loadout;
        }

        // ----------------------------------
        // Inspector
        // ----------------------------------
        [Header("Prefabs")]
        [SerializeField] private ModalConfirmDialog ModalConfirm;
        [SerializeField] private MultiSelectDialog MultiSelect;

        [Header("References")]
        [SerializeField] private Button ResumeButton;
        [SerializeField] private Button RearmRefuelButton;
        [SerializeField] private Button SelectLoadoutButton;
        [SerializeField] private Button EndSortieButton;
        [SerializeField] private TextMeshProUGUI Stats;

        // ----------------------------------
        // Public Methods
        // ----------------------------------
        public async UniTask<RearmResult> RunLoadoutSelector(UniAircraft player)
        {
            // Every handler below captures this local variable itself, not a copy, so assignments
            // made inside them are seen by the wait predicate and by the returned value.
            var result = new RearmResult() {
                Action = Action.Waiting,
                Loadout = player.Stores.LastLoadoutName
            };

            ResumeButton.onClick.AddListener(() => result.Action = Action.Resume);

            // Rearms with the current loadout name without touching result.Loadout, then refreshes
            // the panel so the gun and store counts show the reload.
            RearmRefuelButton.onClick.AddListener(() =>
            {
                player.FireControl.ReloadGun();
                player.Stores.LoadLoadout(player.Stores.LastLoadoutName);
                UpdateStatsText(player);
            });

            SelectLoadoutButton.onClick.AddListener(async () =>
            {
                var availableLoadouts = new List<Loadout>();
                // If the lookup fails the click does nothing; on success the names are offered in
                // the order the loader returned them.
                var success = LoadoutLoader.TryGetAllLoadoutsForAircraft(player.Data.Name, ref availableLoadouts);
                if (success)
                {
                    var loadoutNames = new List<string>();
                    foreach (var loadout in availableLoadouts)
                        loadoutNames.Add(loadout.Name);

                    var newLoadout = await MultiSelect.ShowSelectionDialog("Select Loadout", loadoutNames, player.Stores.LastLoadoutName);
                    player.FireControl.ReloadGun();
                    player.Stores.LoadLoadout(newLoadout);
                    result.Loadout = newLoadout;
                    UpdateStatsText(player);
                }
            });

            // Declining the confirmation leaves Action at Waiting, so the panel stays open.
            EndSortieButton.onClick.AddListener(async () =>
            {
                var confirm = await ModalConfirm.ShowDialog("End Sortie?", "Yes", "No");
                if (confirm)
                    result.Action = Action.EndSortie;
            });

            UpdateStatsText(player);

            gameObject.SetActive(true);
            // If the component is destroyed, the token cancels the wait, and the hide and listener
            // removal after it do not run.
            await UniTask.WaitUntil(() => result.Action != Action.Waiting, cancellationToken: this.GetCancellationTokenOnDestroy());
            gameObject.SetActive(false);

            // Handlers are added anew on every call, so removing them here keeps a later call from
            // also firing closures over an earlier result.
            ResumeButton.onClick.RemoveAllListeners();
            RearmRefuelButton.onClick.RemoveAllListeners();
            SelectLoadoutButton.onClick.RemoveAllListeners();
            EndSortieButton.onClick.RemoveAllListeners();

            return result;
        }

        /// <summary>
        /// Clears and refills the shared builder on each call, then replaces the whole Stats text,
        /// so repeated refreshes never append to earlier output.
        /// </summary>
        private void UpdateStatsText(UniAircraft aircraft)
        {
            builder.Clear();
            builder.AppendLine("Loadout >");
            builder.AppendFormat("  <color=white>{0}</color>\n", aircraft.Stores.LastLoadoutName);

            if (aircraft.FireControl.HasGun)
            {
                builder.AppendLine("Gun >");
                builder.AppendFormat("  <color=white>{0}</color>\n", aircraft.FireControl.Gun.AmmoCount);
            }
            else
            {
                builder.AppendLine("Gun >");
                builder.AppendLine($"  <color=white>N/A</color>");
            }

            builder.AppendLine("Stores >");
            if (aircraft.Stores.GetLoadedStoreCounts().Count > 0)
            {
                foreach (var store in aircraft.Stores.GetLoadedStoreCounts())
                    builder.AppendFormat("  <color=white>{0}x {1}</color>\n", store.Value, store.Key);
            }
            else
            {
                builder.AppendLine("  <color=white>None</color>");
            }

            builder.AppendLine("Fuel >");
            // Normalized fuel is scaled to a percentage and rounded with at least two digits:
            // 0.456 becomes "46" and 0.05 becomes "05".
            builder.AppendFormat("  <color=white>{0:00.}%</color>\n", aircraft.Fuel.GetNormalizedFuel() * 100f);

            builder.AppendLine("Weights >");
            var emptyWeight = aircraft.EmptyWeightKg;
            var fuelWeight = aircraft.Fuel.GetTotalFuelWeightKg();
            var storeWeight = aircraft.Stores.GetTotalWeight();
            // Weights print rounded to whole kilograms; for example, 10000 empty, 3000 fuel and
            // 1000 stores give a total of 14000.
            var totalWeight = emptyWeight + fuelWeight + storeWeight;
            builder.AppendFormat("  <color=white>Empty: <pos=60%>{0:0.}kg</color>\n", emptyWeight);
            builder.AppendFormat("  <color=white>Fuel: <pos=60%>{0:0.}kg</color>\n", fuelWeight);
            builder.AppendFormat("  <color=white>Stores: <pos=60%>{0:0.}kg</color>\n", storeWeight);
            builder.AppendFormat("  <color=white>Total: <pos=60%>{0:0.}kg</color>\n", totalWeight);

            builder.AppendLine("Thrust/Weight >");
            var thrust = 0f;
            // Each engine type adds its afterburner thrust if it has one, else its military
            // thrust, times its instance count. For example, ABThrust 100000 with two instances
            // gives 200000, divided by 10 gives 20000, and over a 14000 kg total that shows as
            // 1.43.
            foreach (var engine in aircraft.Data.Engines)
            {
                var engineThrust = engine.HasAfterburner ? engine.ABThrust : engine.MilThrust;
                thrust += engineThrust * engine.Instances.Count;
            }
            thrust = thrust / 10f;
            var accelSpec = thrust / totalWeight;
            builder.AppendFormat("  <color=white>{0:0.00}%\n", accelSpec);

            Stats.text = builder.ToString();
        }

        // ----------------------------------
        // Private Members
        // ----------------------------------
        private StringBuilder builder = new StringBuilder();
    }
}
