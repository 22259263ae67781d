/*
 * Holds turn and throttle values as plain fields without range checks.
 */
namespace Falcon.Vehicles
{
	public class VehicleInput
	{
		public float Turn;
		public float Throttle;
	}
}
