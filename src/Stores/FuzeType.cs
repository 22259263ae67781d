/*
 * Three fuze types for stores: impact, proximity, and airburst.
 */
namespace Falcon.Stores
{
    public enum FuzeType
    {
        Impact,
        Proximity,
        Airburst
    }
}
