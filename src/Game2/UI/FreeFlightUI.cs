/*
 * Edits the free-flight options: the takeoff airfield on the current map and the start location.
 * Initialize stores the shared mission and free-flight objects, resets the airfield to the map's
 * default and relabels both buttons. Show toggles the listeners that open a selection dialog for
 * each button.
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
    public class FreeFlightUI : MonoBehaviour
    {
        public QuickMissionOptions Mission = new QuickMissionOptions();
        public FreeFlightOptions Options { get; private set; } = new FreeFlightOptions();


        [Header("Buttons")]
        public Button AirfieldButton;
        public Button StartLocationButton;

        [Header("Selectors")] 
        public MultiSelectDialog SelectDialog;


        public void SetStartLocation(StartLocation location)
        {
            this.Options.StartLocation = location;
            StartLocationButton.SetTextTMPro(this.Options.StartLocation.ToString());
        }

        public void SetTakeoffAirfield(string airfieldMapName)
        {
            // Needs Mission to be set first, as Initialize does. The indexers throw if the map or
            // the airfield name is missing from MapLoader's airfield table.
            var airfieldDict = MapLoader.AirfieldsByMapName[this.Mission.MapName];

            this.Options.Airfield = airfieldMapName;
            AirfieldButton.SetTextTMPro(airfieldDict[airfieldMapName].DisplayName);
        }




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

        public void Initialize(QuickMissionOptions missionOptions, FreeFlightOptions freeFlightOptions)
        {
            this.Mission = missionOptions;
            this.Options = freeFlightOptions;

            // The airfield is reset to the map default here on every Initialize, replacing
            // whatever Options.Airfield held, including after a map change.
            string takeoffMapName = MapLoader.Maps[missionOptions.MapName].DefaultAirfield;


            // Choose starting airfield
            this.SetTakeoffAirfield(takeoffMapName);

            // Choose start location
            this.SetStartLocation(this.Options.StartLocation);
        }



        private void RegisterButtons()
        {
            StartLocationButton.onClick.AddListener(async () =>
            {
                StartLocation location = await this.SelectDialog.ShowSelectionDialog<StartLocation>("Start at", this.Options.StartLocation);
                this.SetStartLocation(location);
            });

            AirfieldButton.onClick.AddListener(async () =>
            {
                // Maps display name to internal name, so the dialog lists readable names but
                // returns the key SetTakeoffAirfield needs. Add throws if two airfields share a
                // display name.
                Dictionary<string, string> airfieldDict = new Dictionary<string, string>();
                foreach (StrategicData airfield in MapLoader.AirfieldsByMapName[this.Mission.MapName].Values)
                {
                    airfieldDict.Add(airfield.DisplayName, airfield.Name);
                }

                string takeoffMapName = await this.SelectDialog.ShowSelectionDialog<string>("Select Airfield", airfieldDict, this.Options.Airfield);
                this.SetTakeoffAirfield(takeoffMapName);
            });
        }

        private void UnregisterButtons()
        {
            AirfieldButton.onClick.RemoveAllListeners();
            StartLocationButton.onClick.RemoveAllListeners();
        }

    }
}
