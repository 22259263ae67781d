/*
 * Three stances serialized as JSON names; default(Stance) is Aggressive, the first member.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Falcon.UniversalAircraft
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum Stance
    {
        Aggressive,
        Defensive,
        Passive
    }
}
