/*
 * Whether stores count as weight: Weightless (0) or Weighted (1).
 */
namespace Falcon.Game2.Settings
{
    public enum StoresWeight
    {
        Weightless,
        Weighted
    }
}
