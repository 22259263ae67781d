/*
 * Three quick mission kinds: free flight, dogfight, and strike.
 */
namespace Falcon.Game2.InstantAction
{
	public enum QuickMissionType
	{
		FreeFlight,
		Dogfight,
		Strike
	}
}
