/*
 * Holds the outcome of an arena mission: ticket counts for the blue and red sides, pilots
 * remaining, target counts and which targets were captured or lost, plus a FlightResults object
 * created along with it. The constructor sets only the starting tickets. EndMission later
 * overwrites the end, bleed and loss values and replaces both target lists.
 */
using Falcon.UniversalAircraft;
using System.Collections.Generic;
using UnityEngine;

namespace Falcon.Game2.Arena2
{
    public class ArenaFlightResults
    {
        public FlightResults Flight = new FlightResults();

        public List<string> CapturedTargets = new List<string>();
        public List<string> LostTargets = new List<string>();
        /// <summary>
        /// Neither the constructor nor EndMission sets these, so they keep their default of 2
        /// unless assigned directly.
        /// </summary>
        public int BlueTargets = 2, RedTargets = 2;

        public int PilotsRemaining = 10;

        public int TicketsBlueStart = 100,  TicketsRedStart = 100;
        /// <summary>
        /// These stay at 100 until EndMission runs, whatever start values were passed in.
        /// </summary>
        public int TicketsBlueEnd = 100,  TicketsRedEnd = 100;
        public int TicketsRedBleed = 0, TicketsBlueBleed = 0;
        public int TicketsRedLosses = 0, TicketsBlueLosses = 0;

        public ArenaFlightResults(int ticketsBlueStart, int ticketsRedStart)
        {
            TicketsBlueStart = ticketsBlueStart;
            TicketsRedStart = ticketsRedStart;
        }

        public void EndMission(
            int pilotsRemaining,
            int ticketsBlueBleed,
            int ticketsRedBleed,
            int ticketsBlueLosses,
            int ticketsRedLosses,
            int ticketsBlueEnd,
            int ticketsRedEnd,
            List<string> capturedTargets,
            List<string> lostTargets
        )
        {
            PilotsRemaining = pilotsRemaining;
            TicketsBlueEnd = ticketsBlueEnd;
            TicketsRedEnd = ticketsRedEnd;
            TicketsBlueBleed = ticketsBlueBleed;
            TicketsRedBleed = ticketsRedBleed;
            TicketsBlueLosses = ticketsBlueLosses;
            TicketsRedLosses = ticketsRedLosses;

            // Clearing before AddRange means a second EndMission call replaces the names instead
            // of appending. The names are copied into lists this object owns, so later edits to
            // the caller's lists do not show up here.
            CapturedTargets.Clear();
            CapturedTargets.AddRange(capturedTargets);
            LostTargets.Clear();
            LostTargets.AddRange(lostTargets);
        }
    }
}
