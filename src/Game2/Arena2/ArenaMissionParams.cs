namespace Falcon.Game2.Arena2
{
    /// <summary>
    /// Parameters used to set up a given <see cref="ArenaMission"/>.
    /// </summary>
    public class ArenaMissionParams
    {
        /// <summary>
        /// The name of the mission as defined in the mission data.
        /// </summary>
        public string MissionName = "";

        /// <summary>
        /// The name of the map where the mission takes place.
        /// </summary>
        public string MapName { get { return this.Mission.Map; } }

        /// <summary>
        /// Actual <see cref="ArenaMission"/> parameters.
        /// </summary>
        public ArenaMission Mission = new();

        /// <summary>
        /// Has a mission been requested?
        /// </summary>
        public bool IsMissionRequested = false;

        /// <summary>
        /// Was a mission cancelled?
        /// </summary>
        public bool IsMissionCancelled { get { return !IsMissionRequested; } }
    } 
}
