/*
 * Turns the FalconTrail on the same GameObject on while OwnShip's smoothed pitch G is at or above
 * trailG, and off otherwise. This is checked every physics step. Disabling the component always
 * stops emission.
 */
using Falcon.UniversalAircraft;
using UnityEngine;

namespace Falcon.Effects
{
    [RequireComponent(typeof(FalconTrail))]
    public class FalconWingtipTrail : MonoBehaviour
    {
        public float trailG = 3.5f;
        public UniAircraft OwnShip;

        private FalconTrail wingtipTrail;

        private void Awake()
        {
            wingtipTrail = GetComponent<FalconTrail>();
        }

        private void OnDisable()
        {
            wingtipTrail.SetEmitting(false);
        }

        private void FixedUpdate()
        {
            // With no OwnShip assigned, the trail keeps whatever emitting state it last had.
            if (OwnShip != null)
            {
                wingtipTrail.SetEmitting(OwnShip.FlightStats.PitchGSmooth >= trailG);
            }
        }
    }
}
