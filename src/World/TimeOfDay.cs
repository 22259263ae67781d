/*
 * Five times of day, Dawn (0) through Evening (4).
 */
namespace Falcon.World
{
	public enum TimeOfDay
	{
		Dawn,
		Morning,
		Noon,
		Afternoon,
		Evening
	}
}
