/*
 * Four navigation modes: pursuit, proportional, loft, and sea skim.
 */
namespace Falcon.Stores
{
    public enum Navigation
    {
        Pursuit,
        Proportional,
        Loft,
        SeaSkim
    }
}
