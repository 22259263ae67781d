/*
 * Runs the quick-mission setup screen. The player picks a map, time of day and mission type, fills
 * in mode-specific options on one of three child panels, then either flies or backs out.
 * RunQuickMissionBuilder wires the top-level buttons, shows the UI and waits until Fly or Back
 * sets a finished flag. It then unhooks those buttons, copies each panel's Options into
 * QuickMission and returns it. Changing the map reinitializes all three panels against the new
 * map, changing mission type shows only the matching panel, and Update disables Fly for Strike on
 * any map other than ActionIsland.
 */
using Falcon.Database;
using Falcon.Factions;
using Falcon.Game2.InstantAction;
using Falcon.World;
using Cysharp.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Falcon.Game2.UI
{
    public class QuickMissionBuilder : MonoBehaviour
    {
        [HideInInspector]
        public string DefaultMap = "";


        /// <summary>
        /// The single object that RunQuickMissionBuilder fills in and returns. Its Options are
        /// shared with every panel through Initialize.
        /// </summary>
        public QuickMissionParams QuickMission = new QuickMissionParams();

        [Header("References")]
        public GameObject UIRoot;
        public TextMeshProUGUI Description;

		[Header("Dialog Prefabs")]
		[SerializeField] MapSelectorDialog MapSelector;
		[SerializeField] MultiSelectDialog FlexibleSelector;

		[Header("All-Purpose Buttons")]
		[SerializeField] Button MapButton;
		[SerializeField] Button MissionButton;
		[SerializeField] Button TimeOfDayButton;
		[SerializeField] Button FlyButton;
		[SerializeField] Button BackButton;

        [Header("Mode Option Panels")]
        [SerializeField] FreeFlightUI FreeFlightOptionsUI;
        [SerializeField] DogfightUI DogfightOptionsUI;
        [SerializeField] StrikeUI StrikeOptionsUI;

        /// <summary>
        /// Starts true to match a Fly button that is enabled at start, so Update touches the button
        /// only when the allowed state changes.
        /// </summary>
        bool wasOkay = true;
        private void Update()
        {
            // Flying is allowed when the mission is not Strike, or when it is Strike on
            // ActionIsland. For example, Strike on any other map gives false and locks Fly.
            bool okay = QuickMission.Options.MapName == "ActionIsland" || QuickMission.Options.Mission != QuickMissionType.Strike;
            if (okay != wasOkay)
            {
                if (okay)
                {
                    FlyButton.interactable = true;
                    FlyButton.GetComponentInChildren<TextMeshProUGUI>().text = "FLY >>>";
                }
                else
                {
                    FlyButton.interactable = false;
                    FlyButton.GetComponentInChildren<TextMeshProUGUI>().text = "Not avaialable on this map";
                }
            }
            wasOkay = okay;
        }


        public async UniTask<QuickMissionParams> RunQuickMissionBuilder()
        {
            // The databases must be loaded before the panels build wing labels from display names.
            DatabaseLoader.LoadAllDatabaseEntriesSafe();
            bool isFinished = false;

            // Initialize
            if(QuickMission.Options.MapName.Length > 0)
            {
                // A previously chosen map is kept, and because its name equals the stored one,
                // SetSelectedMap keeps the strike factions and formations.
                SetSelectedMap(QuickMission.Options.MapName);
            }
            else
            {
                // An empty stored name falls back to the default map. That name differs from the
                // empty one, so the strike factions and formations are reset.
                SetSelectedMap(MapLoader.DefaultMap);
            }
            
            SetTimeOfDay(QuickMission.Options.TimeOfDay);
            // Runs after the map is set, so the panel it shows is initialized against the selected
            // map.
            SetSelectedMission(QuickMission.Options.Mission);


            // Fly and Back only set flags; all teardown happens after the wait below.
            FlyButton.onClick.AddListener(() =>
            {
                QuickMission.IsMissionRequested = true;
                isFinished = true;
            });
            BackButton.onClick.AddListener(() => 
            {
                QuickMission.IsMissionRequested = false;
                isFinished = true;
            });
            MapButton.onClick.AddListener(async () =>
            {
                string mapName = await MapSelector.ShowMapSelectDialog(QuickMission.Options.MapName);
                SetSelectedMap(mapName);
            });
            TimeOfDayButton.onClick.AddListener(async () =>
            {
                TimeOfDay timeOfDay = await FlexibleSelector.ShowSelectionDialog<TimeOfDay>("time of day", QuickMission.Options.TimeOfDay);
                SetTimeOfDay(timeOfDay);
            });
            MissionButton.onClick.AddListener(async () =>
            {
                QuickMissionType missionType = await FlexibleSelector.ShowSelectionDialog<QuickMissionType>("mission", QuickMission.Options.Mission);
                SetSelectedMission(missionType);
            });


            UIRoot.SetActive(true);
            // Polls isFinished on each Update. If this object is destroyed first, the wait is
            // cancelled and the code below does not run.
            await UniTask.WaitUntil(() => isFinished, PlayerLoopTiming.Update, this.GetCancellationTokenOnDestroy());

            // Removes the top-level listeners so that a later call does not stack a second set.
            FlyButton.onClick.RemoveAllListeners();
            BackButton.onClick.RemoveAllListeners();
            MapButton.onClick.RemoveAllListeners();
            TimeOfDayButton.onClick.RemoveAllListeners();
            MissionButton.onClick.RemoveAllListeners();
            
            // Reads the current Options from each panel, because a panel's Initialize swaps its
            // Options object and the dialogs edit that object.
            QuickMission.FreeFlight = FreeFlightOptionsUI.Options;
            QuickMission.Dogfight = DogfightOptionsUI.Options;
            QuickMission.Strike = StrikeOptionsUI.Options;

            UIRoot.SetActive(false);

            return QuickMission;
        }

        private void SetSelectedMap(string mapName)
        {
            // LoadAllMapsSafe runs before the Maps lookup below, which throws for an unknown map
            // name.
            MapLoader.LoadAllMapsSafe();

            string oldMapName = QuickMission.Options.MapName;
            QuickMission.Options.MapName = mapName;

            MapButton.SetTextTMPro(MapLoader.GetMapDisplayName(mapName));

            MapData mapData = MapLoader.Maps[mapName];


            FactionLoader.LoadFactionsSafe();

            // Only a real change of map resets the strike sides to the first blue and red faction
            // listed for the new map and blanks every formation slot. Reselecting the same map
            // keeps them.
            if(mapName != oldMapName)
            {
                // Update to new default factions
                QuickMission.Strike.Blufor = FactionLoader.GetFactionByName(mapData.Factions.Blue[0]);
                QuickMission.Strike.Redfor = FactionLoader.GetFactionByName(mapData.Factions.Red[0]);

                for (int i = 0; i < QuickMission.Strike.FriendlyFormations.Length; i++)
                {
                    QuickMission.Strike.FriendlyFormations[i] = "";
                }
                for (int i = 0; i < QuickMission.Strike.EnemyFormations.Length; i++)
                {
                    QuickMission.Strike.EnemyFormations[i] = "";
                }
            }


            // All three panels are reinitialized, not only the visible one, so hidden panels also
            // follow the new map. The free-flight panel resets its airfield to the new map's
            // default.
            FreeFlightOptionsUI.Initialize(QuickMission.Options, QuickMission.FreeFlight);
            DogfightOptionsUI.Initialize(QuickMission.Options, QuickMission.Dogfight);
            StrikeOptionsUI.Initialize(QuickMission.Options, QuickMission.Strike, mapData.InstantAction.Strike);
        }

        private void SetTimeOfDay(TimeOfDay timeOfDay)
        {
            QuickMission.Options.TimeOfDay = timeOfDay;
            TimeOfDayButton.SetTextTMPro(QuickMission.Options.TimeOfDay.ToString());
        }

        private void SetSelectedMission(QuickMissionType missionType)
        {
            QuickMission.Options.Mission = missionType;
            MissionButton.SetTextTMPro(missionType.ToString());

            // Runs before initialization, so the matching panel's listeners are attached and the
            // other panels lose theirs.
            ShowUIForMissionType(missionType);

            switch(missionType)
            {
                case QuickMissionType.FreeFlight:
                    Description.text = "<b>Free Flight</b>\nFreely explore the selected map from an airfield of your choice.";
                    FreeFlightOptionsUI.Initialize(this.QuickMission.Options, this.QuickMission.FreeFlight);
                    break;
                case QuickMissionType.Dogfight:
                    Description.text = "<b>Dogfight</b>\nTeam versus team mode where two groups of aircraft fight until only one side remains.";
                    DogfightOptionsUI.Initialize(this.QuickMission.Options, this.QuickMission.Dogfight);
                    break;
                case QuickMissionType.Strike:
                    Description.text = "<b>Strike</b>\nDestroy a strategic target defended by aircraft and vehicles.";
                    // Strike targets come from MapLoader here, whereas SetSelectedMap passes the
                    // map data's own strike list.
                    List<StrikeData> actions = MapLoader.GetListOfStrikeMissions(QuickMission.Options.MapName);
                    StrikeOptionsUI.Initialize(this.QuickMission.Options, this.QuickMission.Strike, actions);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Exactly one panel is shown for each known type, and an unknown type hides all three.
        /// </summary>
        private void ShowUIForMissionType(QuickMissionType missionType)
        {
            switch(missionType)
            {
                case QuickMissionType.FreeFlight:
                    FreeFlightOptionsUI.Show(true);
                    DogfightOptionsUI.Show(false);
                    StrikeOptionsUI.Show(false);
                    break;
                case QuickMissionType.Dogfight:
                    FreeFlightOptionsUI.Show(false);
                    DogfightOptionsUI.Show(true);
                    StrikeOptionsUI.Show(false);
                    break;
                case QuickMissionType.Strike:
                    FreeFlightOptionsUI.Show(false);
                    DogfightOptionsUI.Show(false);
                    StrikeOptionsUI.Show(true);
                    break;
                default:
                    FreeFlightOptionsUI.Show(false);
                    DogfightOptionsUI.Show(false);
                    StrikeOptionsUI.Show(false);
                    break;

            }
        }

    }
}
