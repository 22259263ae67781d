/*
 * Two countermeasure kinds, Flare (0) and Chaff (1).
 */
namespace Falcon.Targeting
{
    public enum CountermeasureType
    {
        Flare,
        Chaff
    }
}
