using Falcon.Constants;
using Falcon.UniversalAircraft;
using Falcon.Vehicles;
using UnityEngine;

namespace Falcon.Cockpits
{
    /// <summary>
    /// The base class for all implementable flight instruments. The ownship is accessed through subclasses.
    /// </summary>
    public abstract class FlightInstruments : MonoBehaviour
    {
        [Header("General Settings")]
        public Units.Speed speedUnits = Units.Speed.Knots;
        public Units.Altitude altitudeUnits = Units.Altitude.Feet;
        public Units.Distance distanceUnits = Units.Distance.NauticalMiles;

        /// <summary>
        /// The aircraft these instruments display.
        /// </summary>
        protected UniAircraft Ownship { get; private set; }

        /// <summary>
        /// Refers to the ownship's flight stats. Shortend for ease of access.
        /// </summary>
        protected FlightStats FlightStats => Ownship.FlightStats;

        /// <summary>
        /// Called by <see cref="Cockpit"/>.
        /// </summary>
        public void AssignOwnship(UniAircraft aircraft)
        {
            // Ownship is set before the hook so overrides can read it. A null aircraft is stored
            // as given.
            Ownship = aircraft;
            OnOwnShipAssigned();
        }

        /// <summary>
        /// Implementable method to do really anything: optimize performance, setup color etc.
        /// </summary>
        protected abstract void OnOwnShipAssigned();
    }
}
