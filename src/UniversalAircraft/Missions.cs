using System.Collections.Generic;

namespace Falcon.UniversalAircraft
{
    /// <summary>
    /// Missions form a stack: a new mission suspends the current one, and finishing it resumes the
    /// one below.
    /// </summary>
    public class Missions
    {
        private Stack<IMission> missions = new Stack<IMission>();
        public MissionType ActiveType => ActiveMission.Type;
        /// <summary>
        /// This never throws on an empty stack, because the stack always keeps at least one
        /// NoneMission.
        /// </summary>
        public IMission ActiveMission => missions.Peek();

        public Missions()
        {
           var none = new NoneMission();
            StartNewMission(none);
        }

        public IMission StartNewMission(IMission missionToStart)
        {
            missions.Push(missionToStart);
            return missionToStart;
        }

        /// <summary>
        /// Pops the current mission off the stack, returning the next mission in the queue <br />
        /// If the current mission is the last, a new <see cref="NoneMission"/> is created
        /// </summary>
        public IMission FinishActiveMission()
        {
            _ = missions.Pop();
            if (missions.Count == 0)
            {
                missions.Push(new NoneMission());
            }
            return ActiveMission;
        }
    }
}
