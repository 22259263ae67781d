/*
 * Dataless mission of type None, which Missions keeps when its stack would otherwise be empty.
 */
namespace Falcon.UniversalAircraft
{
    public class NoneMission : IMission
    {
        public MissionType Type => MissionType.None;
    }
}
