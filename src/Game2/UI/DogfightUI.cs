/*
 * Edits the dogfight options of a quick mission. Eight wing buttons (four allied, four enemy) plus
 * the situation, altitude, separation and loadout buttons each open a selection dialog, write the
 * chosen value into Options and relabel the button. Initialize takes the shared mission and
 * dogfight option objects and relabels every button from them. Show(true) attaches the click
 * listeners, and Show(false) strips them before the panel is deactivated. Each setter both stores
 * a value and updates its button label, so Options and the visible text stay in step, and
 * QuickMissionBuilder reads Options back once the player leaves the builder.
 */
using Falcon.Database;
using Falcon.Factions;
using Falcon.Game2.InstantAction;
using Falcon.World;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;

namespace Falcon.Game2.UI
{
    public class DogfightUI : MonoBehaviour
    {
        /// <summary>
        /// Replaced by Initialize with the builder's shared mission options.
        /// </summary>
        public QuickMissionOptions Mission = new QuickMissionOptions();
        /// <summary>
        /// The private setter means only Initialize swaps the object. Every setter and button
        /// handler mutates whichever object is current, and the builder copies this property out
        /// when it finishes.
        /// </summary>
        public DogfightOptions Options { get; private set; } = new DogfightOptions();

        [Header("Buttons")]
        [SerializeField] Button Allied1Button;
        [SerializeField] Button Allied2Button;
        [SerializeField] Button Allied3Button;
        [SerializeField] Button Allied4Button;
        [Space]
        [SerializeField] Button Enemy1Button;
        [SerializeField] Button Enemy2Button;
        [SerializeField] Button Enemy3Button;
        [SerializeField] Button Enemy4Button;
        [Space]
        [SerializeField] Button SituationButton;
        [SerializeField] Button AltitudeButton;
        [SerializeField] Button DistanceButton;
        [SerializeField] Button LoadoutButton;

        [Header("Selectors")]
        public MultiSelectDialog SelectDialog;
        /// <summary>
        /// Dialog opened by all eight wing buttons.
        /// </summary>
        public WingSelectDialog WingSelectDialog;


        /// <summary>
        /// Listeners are added before the panel becomes active and removed before it is
        /// deactivated. Removal uses RemoveAllListeners, so it also clears any listener that other
        /// code attached to these buttons.
        /// </summary>
        public void Show(bool show)
        {
            if (show)
            {
                RegisterButtons();
            }
            else
            {
                UnregisterButtons();
            }
            this.gameObject.SetActive(show);
        }


        /// <summary>
        /// Calling each setter with the value already held by the new Options leaves the values
        /// unchanged and serves to refresh every button label. Wings have no setter, so their
        /// labels go through UpdateWingButtonText directly.
        /// </summary>
        public void Initialize(QuickMissionOptions missionOptions, DogfightOptions dogfightOptions)
        {
            this.Mission = missionOptions;
            this.Options = dogfightOptions;

            
            // Update fields
            this.SetAltitudeFeet(this.Options.AltitudeFeet);
            this.SetLoadout(this.Options.Loadout);
            this.SetSeparation(this.Options.SeparationMiles);
            this.SetSituation(this.Options.Situation);

            this.UpdateWingButtonText(Allied1Button, this.Options.AlliedWing1);
            this.UpdateWingButtonText(Allied2Button, this.Options.AlliedWing2);
            this.UpdateWingButtonText(Allied3Button, this.Options.AlliedWing3);
            this.UpdateWingButtonText(Allied4Button, this.Options.AlliedWing4);
            this.UpdateWingButtonText(Enemy1Button, this.Options.EnemyWing1);
            this.UpdateWingButtonText(Enemy2Button, this.Options.EnemyWing2);
            this.UpdateWingButtonText(Enemy3Button, this.Options.EnemyWing3);
            this.UpdateWingButtonText(Enemy4Button, this.Options.EnemyWing4);
        }

        public void SetSituation(DogfightSituation situation)
        {
            this.Options.Situation = situation;
            // The label is the raw enum name, unlike the loadout, which is mapped to spaced text.
            SituationButton.SetTextTMPro(this.Options.Situation.ToString());
        }

        public void SetLoadout(DogfightLoadouts loadouts)
        {
            this.Options.Loadout = loadouts;
            string loadoutText;
            switch(this.Options.Loadout)
            {
                case DogfightLoadouts.GunsOnly:
                    loadoutText = "Guns Only";
                    break;
                case DogfightLoadouts.Dogfight:
                    loadoutText = "Dogfight";
                    break;
                case DogfightLoadouts.AirSuperiority:
                    loadoutText = "Air Superiority";
                    break;
                // An unlisted loadout value is still stored in Options; only its label falls back
                // to the guns-only text.
                default:
                    loadoutText = "Guns Only";
                    break;

            }
            LoadoutButton.SetTextTMPro(loadoutText);
        }

        public void SetAltitudeFeet(float feet)
        {
            this.Options.AltitudeFeet = feet;
            // The format "0." rounds to a whole number with no decimals, so 1000f shows as "1000
            // ft" and 4999.6f as "5000 ft".
            AltitudeButton.SetTextTMPro($"{this.Options.AltitudeFeet:0.} ft");
        }
        public void SetSeparation(float miles)
        {
            // Same rounding as altitude, so 3f shows as "3 miles".
            this.Options.SeparationMiles = miles;
            DistanceButton.SetTextTMPro($"{this.Options.SeparationMiles:0.} miles");
        }





        /// <summary>
        /// Each handler awaits its dialog and then calls the matching setter, so a label changes
        /// only once the dialog has returned a value.
        /// </summary>
        private void RegisterButtons()
        {
            SituationButton.onClick.AddListener(async () => 
            {
                DogfightSituation situation = await this.SelectDialog.ShowSelectionDialog<DogfightSituation>("Situation", this.Options.Situation);
                this.SetSituation(situation);
            });

            LoadoutButton.onClick.AddListener(async () =>
            {
                // Keys are the labels shown in the dialog and match the strings SetLoadout
                // produces for the same values.
                Dictionary<string, DogfightLoadouts> loadouts = new Dictionary<string, DogfightLoadouts>()
                {
                    {"Guns Only", DogfightLoadouts.GunsOnly },
                    {"Dogfight", DogfightLoadouts.Dogfight},
                    {"Air Superiority", DogfightLoadouts.AirSuperiority }
                };

                DogfightLoadouts loadout = await this.SelectDialog.ShowSelectionDialog<DogfightLoadouts>("Loadout", loadouts, this.Options.Loadout);
                this.SetLoadout(loadout);
            });

            DistanceButton.onClick.AddListener(async () =>
            {
                // Fixed distance choices. The dialog returns the float value, which SetSeparation
                // then stores and formats.
                Dictionary<string, float> distances = new Dictionary<string, float>()
                {
                    {"1 miles", 1f},
                    {"3 miles", 3f},
                    {"5 miles", 5f},
                    {"10 miles", 10f},
                    {"20 miles", 20f},
                };

                float dist = await this.SelectDialog.ShowSelectionDialog<float>("Distance", distances, this.Options.SeparationMiles);
                this.SetSeparation(dist);
            });

            AltitudeButton.onClick.AddListener(async () =>
            {
                Dictionary<string, float> altitudes = new Dictionary<string, float>()
                {
                    {"1000 ft", 1000f},
                    {"3000 ft", 3000f},
                    {"5000 ft", 5000f},
                    {"10000 ft", 10000f},
                    {"15000 ft", 15000f},
                };

                float alt = await this.SelectDialog.ShowSelectionDialog<float>("Altitude", altitudes, this.Options.AltitudeFeet);
                this.SetAltitudeFeet(alt);
            });


            // The wing returned by the dialog is assigned back to the same Options field it was
            // read from, so one click edits exactly one slot.
            Allied1Button.onClick.AddListener(async () =>
            {
                this.Options.AlliedWing1 = await UpdateWing(Allied1Button, this.Options.AlliedWing1);
            });
            Allied2Button.onClick.AddListener(async () =>
            {
                this.Options.AlliedWing2 = await UpdateWing(Allied2Button, this.Options.AlliedWing2);
            });
            Allied3Button.onClick.AddListener(async () =>
            {
                this.Options.AlliedWing3 = await UpdateWing(Allied3Button, this.Options.AlliedWing3);
            });
            Allied4Button.onClick.AddListener(async () =>
            {
                this.Options.AlliedWing4 = await UpdateWing(Allied4Button, this.Options.AlliedWing4);
            });

            Enemy1Button.onClick.AddListener(async () =>
            {
                this.Options.EnemyWing1 = await UpdateWing(Enemy1Button, this.Options.EnemyWing1);
            });
            Enemy2Button.onClick.AddListener(async () =>
            {
                this.Options.EnemyWing2 = await UpdateWing(Enemy2Button, this.Options.EnemyWing2);
            });
            Enemy3Button.onClick.AddListener(async () =>
            {
                this.Options.EnemyWing3 = await UpdateWing(Enemy3Button, this.Options.EnemyWing3);
            });
            Enemy4Button.onClick.AddListener(async () =>
            {
                this.Options.EnemyWing4 = await UpdateWing(Enemy4Button, this.Options.EnemyWing4);
            });
        }

        /// <summary>
        /// Relabels the button with the wing the dialog yields and returns that wing. Storing it in
        /// Options is left to the caller.
        /// </summary>
        private async UniTask<QuickMissionWing> UpdateWing(Button button, QuickMissionWing wing)
        {
            wing = await WingSelectDialog.ShowWingDialog(wing);
            UpdateWingButtonText(button, wing);

            return wing;
        }





        private void UpdateWingButtonText(Button button, QuickMissionWing wing)
        {
            // The label is count, skill name and unit display name; for example, a wing with Count
            // 2 gives "2 <skill> <display name>". The display name comes from DatabaseLoader,
            // which RunQuickMissionBuilder loads before any panel is initialized.
            string buttonText = $"{wing.Count} {wing.Skill.ToString()} {DatabaseLoader.GetDisplayName(wing.UnitName)}";
            button.SetTextTMPro(buttonText);
        }

        /// <summary>
        /// Clears all twelve buttons that RegisterButtons attaches to.
        /// </summary>
        private void UnregisterButtons()
        {
            Allied1Button.onClick.RemoveAllListeners();
            Allied2Button.onClick.RemoveAllListeners();
            Allied3Button.onClick.RemoveAllListeners();
            Allied4Button.onClick.RemoveAllListeners();
            Enemy1Button.onClick.RemoveAllListeners();
            Enemy2Button.onClick.RemoveAllListeners();
            Enemy3Button.onClick.RemoveAllListeners();
            Enemy4Button.onClick.RemoveAllListeners();
            SituationButton.onClick.RemoveAllListeners();
            AltitudeButton.onClick.RemoveAllListeners();
            DistanceButton.onClick.RemoveAllListeners();
            LoadoutButton.onClick.RemoveAllListeners();
        }

    }
}
