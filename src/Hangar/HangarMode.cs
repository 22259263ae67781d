/*
 * Runs a hangar session around one spawned aircraft. StartHangarStandalone spawns a frozen
 * aircraft from a prefab, sets up the fuel slider from its fuel, aims the hangar camera at it and
 * passes its stores to the loadout selector. Moving the slider then updates the aircraft's fuel
 * and the summary display. Apply copies the selector's stores into this Loadout, destroys the
 * aircraft and raises OnRequestClose with true; cancel does the same without copying and passes
 * false.
 */
using System;
using Falcon.Constants;
using Falcon.Stores;
using Falcon.UniversalAircraft;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Falcon.Hangar
{
    public class HangarMode : MonoBehaviour
    {
        [Header("UI")]
        [SerializeField] private Canvas HangarUI;

        [Header("Buttons")] 
        [SerializeField] private Button applyButton;
        [SerializeField] private Button cancelButton;
        [SerializeField] private Button takeOffButton;

        [Header("Fuel Slider")] 
        [SerializeField] private Slider fuelSlider;
        [SerializeField] private SyncTextToSlider fuelSliderReadout;
        
        [Header("Displays")]
        [SerializeField] private HangarSummaryDisplay summaryDisplay;
        [SerializeField] private HangarLoadoutSelector loadoutSelector;

        [Space]
        [SerializeField] private HangarCamera hangarCamera;

        /// <summary>
        /// The argument tells listeners whether the hangar changes were applied.
        /// </summary>
        public Action<bool> OnRequestClose;
        public Action OnRequestTakeoff;

        public Loadout Loadout { get; private set; } = new Loadout();

        private UniAircraft spawnedPlane;

        //Lifecycle
        private void Awake()
        {
            applyButton.onClick.AddListener(RequestCloseAndApply);
            cancelButton.onClick.AddListener(RequestCloseWithoutChange);
            takeOffButton.onClick.AddListener(RequestSortie);
            
            fuelSlider.onValueChanged.AddListener(SetFuelLevel);
        }

        private void OnDestroy()
        {
            applyButton.onClick.RemoveListener(RequestCloseAndApply);
            cancelButton.onClick.RemoveListener(RequestCloseWithoutChange);
            takeOffButton.onClick.RemoveListener(RequestSortie);
            
            fuelSlider.onValueChanged.RemoveListener(SetFuelLevel);
        }

        public void EndHangarSession()
        {
            if (spawnedPlane != null)
            {
                Destroy(spawnedPlane.gameObject);
            }
        }

        public void RequestCloseAndApply()
        {
            // Only the stores come from the selector; the NormalizedFuel already set by the slider
            // is kept.
            Loadout.Stores = loadoutSelector.Loadout.Stores;
            
            EndHangarSession();
            OnRequestClose?.Invoke(true);
        }

        public void RequestCloseWithoutChange()
        {
            EndHangarSession();
            OnRequestClose?.Invoke(false);
        }

        private void RequestSortie()
        {
        }

        public void StartHangarStandalone(Transform aircraftParent, UniAircraft aircraftPrefab)
        {
            //Spawn aircraft
            spawnedPlane = Instantiate(aircraftPrefab, aircraftParent);
            spawnedPlane.ForceFrozen = true;

            //Setup fuel slider to reflect starting fuel
            fuelSlider.maxValue = spawnedPlane.Fuel.CurrentFuelWeightKg.ConvertWeight(summaryDisplay.WeightUnits);
            // The maximum set above is the aircraft's fuel at spawn, in display units; the minimum
            // is 10% of it and the start value 50%, so a maximum of 4000 gives a range of 400 to
            // 4000 that starts at 2000.
            fuelSlider.minValue = fuelSlider.maxValue * 0.1f;
            
            // Assigning the value raises onValueChanged, which runs SetFuelLevel against the
            // aircraft assigned above.
            fuelSlider.value = fuelSlider.maxValue * 0.5f;
            
            fuelSliderReadout.Suffix = summaryDisplay.WeightUnits.GetAbbreviation();
            
            //Setup camera
            hangarCamera.Target = spawnedPlane.transform;
            
            //Setup stores
            loadoutSelector.InitializeSelector(spawnedPlane.Stores);
            
        }

        private void SetFuelLevel(float value)
        {
            // Normalizes against zero rather than the slider minimum, so the lowest setting gives
            // 0.1 rather than 0, and the ratio is the same whatever the display units.
            float normalizedFuel = Mathf.InverseLerp(0, fuelSlider.maxValue, value);
            Loadout.NormalizedFuel = normalizedFuel;
            
            //Update Aircraft
            spawnedPlane.Fuel.SetNormalizedFuel(Loadout.NormalizedFuel);
            
            //Update display
            summaryDisplay.UpdateDisplay(spawnedPlane);
        }
    }
}
