/*
 * Wheel position as center, left, or right, serialized to JSON by name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Falcon.UniversalAircraft
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum UniWheelPosition
    {
        Center,
        Left,
        Right
    }
}
