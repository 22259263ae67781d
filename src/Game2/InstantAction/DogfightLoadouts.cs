/*
 * Three dogfight loadout choices, from guns only to air superiority.
 */
namespace Falcon.Game2.InstantAction
{
    public enum DogfightLoadouts
    {
        GunsOnly,
        Dogfight,
        AirSuperiority
    }
}
