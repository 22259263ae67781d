/*
 * Groups aircraft into flights that share one mission stack and follow a lead. Adding the first
 * aircraft registers the flight in the static AllFlights list and makes that aircraft the lead.
 * Every member's pilot receives its formation index and the active mission, and the flight
 * subscribes to the aircraft's destroyed event. Starting or completing a mission, or losing a
 * member, pushes the current mission to every pilot again. Removing the last member marks the
 * flight destroyed and unregisters it.
 */
using Falcon.Factions;
using System;
using System.Collections.Generic;
using UnityEngine;
#nullable enable

namespace Falcon.UniversalAircraft
{
    public class UniFlight
    {
        /// <summary>
        /// Shared by every flight. Only AddAircraft (first member) and RemoveAircraft (last member)
        /// change it.
        /// </summary>
        public static readonly List<UniFlight> AllFlights = new List<UniFlight>();

        public string Name = "";
        /// <summary>
        /// Read through the lead, so it only has a value after the first AddAircraft.
        /// </summary>
        public Coalition Coalition => Lead.Target.Coalition;
        public UniAircraft Lead;

        private readonly Missions missions = new Missions();
        public IMission ActiveMission => missions.ActiveMission;
        public MissionType ActiveType => missions.ActiveType;

        private readonly List<UniAircraft> flightMembers = new List<UniAircraft>();
        public bool IsActiveMissionCombat => missions.ActiveType == MissionType.AttackAircraft 
            || missions.ActiveType == MissionType.AttackFlight 
            || missions.ActiveType == MissionType.InvestigatePoint;
        public bool IsDestroyed { get; private set; }

        public Stance Stance = Stance.Defensive;
        /// <summary>
        /// Starts from the Fighter table; the constructor then replaces its Data with the given
        /// table.
        /// </summary>
        public ROE RulesOfEngagement = new ROE(ROEData.Fighter);

        public int FlightSize => flightMembers.Count;

        public UniFlight(string flightName, Stance stance, ROEData rulesOfEngagement)
        {
            Name = flightName;
            Stance = stance;
            RulesOfEngagement.Data = rulesOfEngagement;
        }

        public void AddAircraft(UniAircraft aircraft)
        {
            if (flightMembers.Count == 0)
            {
                //This is a new flight
                AllFlights.Add(this);
                Lead = aircraft; //Only newly active flights can have a new lead, but this function should usually only be called once anyway
            }
            flightMembers.Add(aircraft);
            var pilot = aircraft.UniPilot;
            pilot.Flight = this;
            // The index is the member's position in the list, and 0 is the lead.
            pilot.FormationIndex = flightMembers.Count - 1;
            pilot.StartNewIndividualMission(ActiveMission);

            // RemoveAircraft unsubscribes this handler, so each aircraft is removed at most once
            // through the event.
            aircraft.OnAircraftDestroyed += RemoveAircraft;
        }

        public void RemoveAircraft(UniAircraft destroyedAircraft)
        {
            destroyedAircraft.OnAircraftDestroyed -= RemoveAircraft;
            //Remove aircraft
            flightMembers.Remove(destroyedAircraft);
            if (flightMembers.Count == 0)
            {
                //No craft left
                if (UniPilot.ShowDebug) Debug.Log($"Flight {Name} destroyed!");
                IsDestroyed = true;
                AllFlights.Remove(this);
                return;
            }
            //Remaining flight members

            //Set new lead
            Lead = flightMembers[0];

            //Update formation indices and missions
            for (int i = 0; i < flightMembers.Count; i++)
            {
                // Indices close up after a removal. For example, with members A, B and C, losing B
                // moves C from index 2 to 1, and A stays lead.
                flightMembers[i].UniPilot.FormationIndex = i;
                flightMembers[i].UniPilot.StartNewIndividualMission(ActiveMission);
            }
        }

        public void StartNewMission(IMission mission)
        {
            if (UniPilot.ShowDebug) Debug.Log($"Flight {Name}: Starting NEW mission {mission.Type}.");
            missions.StartNewMission(mission);
            foreach (UniAircraft member in flightMembers)
            {
                member.UniPilot.StartNewIndividualMission(mission);
            }
        }

        public void CompleteActiveMission()
        {
            if (UniPilot.ShowDebug) Debug.Log($"Flight {Name}: Completed mission {missions.ActiveType}.");
            // When the stack empties, Missions supplies a NoneMission, so there is always an
            // active mission to hand to the pilots.
            var _ = missions.FinishActiveMission();
            if (UniPilot.ShowDebug) Debug.Log($"Flight {Name}: Starting next mission {missions.ActiveType}.");
            foreach (UniAircraft member in flightMembers)
            {
                member.UniPilot.StartNewIndividualMission(missions.ActiveMission);
            }
        }

        public UniAircraft GetRandomMember()
        {
            // The upper bound of the integer Range is exclusive, so any member can be picked. The
            // flight must have at least one member.
            var index = UnityEngine.Random.Range(0, flightMembers.Count);
            return flightMembers[index];
        }

        public static Vector3 GetFormationOffset(int position)
        {
            // Positions wrap every four. For example, 5 becomes 1, giving (50, -5, -30), while 0,
            // 4 and any negative remainder give zero, the lead's own spot.
            position = position % 4;
            var positionWithLead = position switch
            {
                1 => new Vector3(50, -5, -30),
                2 => new Vector3(-50, -5, -30),
                3 => new Vector3(100, -10, -60),
                _ => Vector3.zero
            };
            return positionWithLead;
        }
    }
}
