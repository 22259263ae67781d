/*
 * Chase camera roll reference: follow the horizon or the aircraft.
 */
namespace Falcon.Game2.Settings
{
    public enum ChaseRoll
    {
        Horizon,
        Aircraft
    }
}
