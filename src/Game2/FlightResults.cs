/*
 * Collects the outcome of one flight: elapsed seconds, flags for pilot death and aircraft loss or
 * damage, a list of timed text events, and one kill log for each side. Each kill goes into the
 * KillLog of its owner, and the constructor creates all three of those logs up front.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Falcon.Targeting;

using Falcon.Utilities;
using Falcon.Constants;

namespace Falcon.Game2
{
    public class FlightResults
    {
        public enum KillLogOwner
        {
            Player = 0,
            Ally = 1,
            Enemy = 2
        }

        public TimeSpan FlightTime
        {
            get { return TimeSpan.FromSeconds(SecondsElapsed); }
        }

        public float SecondsElapsed;

        public bool IsPlayerKilled;
        public bool IsAircraftLost;
        public bool IsAircraftDamaged;

        public List<FlightEvent> FlightEvents;

        public Dictionary<KillLogOwner, KillLog> KillLogs;

        /// <summary>
        /// The owner's log is read through the indexer, so this depends on the constructor having
        /// added all three owners; if KillLogs is replaced by a dictionary that lacks an owner,
        /// this throws KeyNotFoundException.
        /// </summary>
        public void AddDestroyedTarget(string name, TargetType type, KillLogOwner owner)
        {
            KillLogs[owner].AddKill(name, type);
        }

        public FlightResults()
        {
            FlightEvents = new List<FlightEvent>();
            KillLogs = new Dictionary<KillLogOwner, KillLog>()
            {
                { KillLogOwner.Player, new KillLog() },
                { KillLogOwner.Ally, new KillLog() },
                { KillLogOwner.Enemy, new KillLog() }
            };
        }
    }

    public class FlightEvent
    {
        public float MissionTime;
        public string Event = "";

        public FlightEvent(float time, string eventText)
        {
            MissionTime = time;
            Event = eventText;
        }
    }
}
