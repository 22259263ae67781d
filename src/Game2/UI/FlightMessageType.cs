/*
 * Two flight message categories: Flight (0) and Mission (1).
 */
namespace Falcon.Game2.UI
{
	public enum FlightMessageType
	{
		Flight,
		Mission
	}
}
