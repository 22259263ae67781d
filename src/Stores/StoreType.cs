/*
 * Three store kinds, serialized by Json.NET as member-name strings.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Falcon.Stores
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum StoreType
    {
        Cosmetic,
        FuelTank,
        Munition
    }
}
