using Falcon.UniversalAircraft;
using UnityEngine;

namespace Falcon.Cockpits
{
    /// <summary>
    /// The cockpit as a whole, which contains all the dynamic instruments and controls.
    /// </summary>
    public class Cockpit : MonoBehaviour
    {
        public FlightInstruments[] Displays = System.Array.Empty<FlightInstruments>();

        private UniAircraft ownShip;

        /// <summary>
        /// Sets the ownship for all the <see cref="FlightInstruments"/>.
        /// </summary>
        public void SetOwnShip(UniAircraft aircraft)
        {
            // A null aircraft is ignored, so the displays keep the previous ownship.
            if (aircraft == null)
            {
                return;
            }

            ownShip = aircraft;
            foreach (FlightInstruments element in Displays)
            {
                // Each display runs its own OnOwnShipAssigned hook. Every entry in Displays must
                // be non-null.
                element.AssignOwnship(ownShip);
            }
        }

        public void ShowDisplays(bool show)
        {
            foreach (FlightInstruments cockpitDisplay in Displays)
            {
                cockpitDisplay.gameObject.SetActive(show);
            }
        }

        public void DestroyCockpit()
        {
            ownShip = null;
            Destroy(gameObject);
        }

        public void AutoAssignDisplays()
        {
            // Only active children are found, since includeInactive is not passed. This replaces
            // any hand-assigned list.
            Displays = GetComponentsInChildren<FlightInstruments>();
        }
    }
}
