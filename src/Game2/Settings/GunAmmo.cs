/*
 * Gun ammunition setting; default(GunAmmo) is Unlimited because it is value 0.
 */
namespace Falcon.Game2.Settings
{
    public enum GunAmmo
    {
        Unlimited,
        Limited
    }
}
