/*
 * Four pilot skill levels, Rookie to Ace, serialized by Json.NET as names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Falcon.UniversalAircraft
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum PilotSkill
    {
        Rookie,
        Average,
        Veteran,
        Ace
    }
}
