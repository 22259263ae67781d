/*
 * Five view categories: aircraft, vehicle, munition, ship, and structure.
 */
namespace Falcon
{
    public enum ViewType
    {
        Aircraft,
        Vehicle,
        Munition,
        Ship,
        Structure
    }
}
