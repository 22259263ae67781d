/*
 * Front or rear formation position, serialized to JSON by member name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Falcon.Factions
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FormationPosition
    {
        Front,
        Rear
    }
}
