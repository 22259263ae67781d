/*
 * Eight guidance types, None first, so default(GuidanceType) means no guidance.
 */
namespace Falcon.Stores
{
    public enum GuidanceType
    {
        None,
        Infrared,
        ActiveRadar,
        SemiActiveRadar,
        Radiation,
        Visual,
        Laser,
        Command
    }
}
