/*
 * Control damage locations serialized by name; None is last, so the default value is Pitch.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Falcon.UniversalAircraft
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ControlDamageLocations
    {
        Pitch,
        Yaw,
        Roll,
        RCS,
        None
    }
}
