/*
 * Feeds an AV8B-style HUD from the assigned ownship. Each frame, Update does nothing until an
 * ownship is set, finds the cockpit camera by tag and hands it to the flight path marker and gun
 * piper, then copies speed, altitude, nozzle angle, alpha, Mach and G into the HUD elements. Each
 * physics step, FixedUpdate casts a 500 m ray from the gun's first fire point against terrain and
 * passes the hit point, or the point 500 m ahead, to the piper. OnOwnShipAssigned looks up the gun
 * and hides the piper when there is none.
 */
using Falcon.Constants;
using UnityEngine;

namespace Falcon.Cockpits
{
    /// <summary>
    /// An example HUD.
    /// </summary>
    public class AV8BHud : FlightInstruments
    {
        [Header("AV8B Settings")]
        public HudSpeed airspeed;
        public HudAltimeter altimeter;
        public HudNozzleAngle nozzle;
        public HudFlightPathMarker flightPathMarker;
        public HudGunPiper gunPiper;
        public HudValue alpha;
        public HudValue mach;
        public HudValue G;

        private Weapons.Gun gun;
        private Vector3 impactPoint = Vector3.zero;

        private Camera cockpitCam;

        private void Update()
        {
            if (Ownship == null)
            {
                return;
            }

            // The camera lookup repeats every frame until a tagged camera is found, and both
            // projecting elements return early while their camera is null.
            if (cockpitCam == null)
            {
                GameObject ccam = GameObject.FindGameObjectWithTag("CockpitCamera");
                if (ccam != null)
                {
                    cockpitCam = ccam.GetComponent<Camera>();
                }

                if (cockpitCam != null)
                {
                    flightPathMarker.CockpitCamera = cockpitCam;
                    gunPiper.CockpitCamera = cockpitCam;
                }
            }

            airspeed.speed = FlightStats.IndicatedAirspeed;
            altimeter.altitude = FlightStats.Altitude;
            nozzle.angle = Ownship.GetNozzleAngle();
            alpha.value = FlightStats.AngleOfAttack;
            mach.value = FlightStats.Mach;
            G.value = FlightStats.PitchGSmooth;

            flightPathMarker.ownShipPosition = FlightStats.Position;
            flightPathMarker.velocity = FlightStats.Velocity;
        }

        private void FixedUpdate()
        {
            if (gun == null)
            {
                return;
            }

            Transform firePoint = gun.GetFirePoint(0);
            bool didHit = Physics.Raycast(new Ray(firePoint.position, firePoint.forward), out RaycastHit hit, 500f, LayerIDs.Terrain.Mask);
            impactPoint = firePoint.position + (firePoint.forward * 500f);
            if (didHit)
            {
                impactPoint = hit.point;
            }
            gunPiper.ImpactPoint = impactPoint;
        }

        protected override void OnOwnShipAssigned()
        {
            if (Ownship != null)
            {
                gun = Ownship.GetComponentInChildren<Weapons.Gun>();
            }

            gunPiper.gameObject.SetActive(gun != null);
        }
    }
}
