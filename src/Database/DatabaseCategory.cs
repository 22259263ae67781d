/*
 * Six database categories; Json.NET reads and writes them as member-name strings, not integers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Falcon.Database
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum DatabaseCategory
    {
        FixedWing,
        AirDefense,
        Munition,
        RotaryWing,
        Vehicle,
        Sea
    }
}
