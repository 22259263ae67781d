/*
 * Collects the outcome of a quick mission: the chosen mission type, the flight results, and strike
 * or dogfight tallies, where Failed on each tally is always the inverse of Successful.
 */
using Falcon.Game2.InstantAction;

namespace Falcon.Game2
{
    public class InstantActionResults
    {
        public QuickMissionType MissionType;
        public StrikeResults Strike;
        public DogfightResults Dogfight;
        public FlightResults Flight;

        public void StartMission(QuickMissionType mode)
        {
            MissionType = mode;
        }

        /// <summary>
        /// Only the flight results are stored here; Strike and Dogfight are left unchanged and must
        /// be assigned directly.
        /// </summary>
        public void CompleteMission(FlightResults results)
        {
            Flight = results;
        }
    }

    public class StrikeResults
    {
        public bool Successful;
        public int TotalTargets;
        public int DestroyedTargets;

        public bool Failed => !Successful;

        public StrikeResults(int totalTargets, int destroyedTargets, bool success)
        {
            Successful = success;
            TotalTargets = totalTargets;
            DestroyedTargets = destroyedTargets;
        }
    }

    public class DogfightResults
    {
        public bool Successful;
        public int TotalTargets;
        public int DestroyedTargets;
        public bool Failed => !Successful;

        /// <summary>
        /// Unlike the StrikeResults constructor, this one takes the success flag as its first
        /// parameter.
        /// </summary>
        public DogfightResults(bool success, int totalTargets, int destroyedTargets)
        {
            TotalTargets = totalTargets;
            DestroyedTargets = destroyedTargets;
            Successful = success;
        }
    }
}
