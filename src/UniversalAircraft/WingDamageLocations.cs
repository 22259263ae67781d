/*
 * Wing and stabilizer damage locations serialized by name; None is last, so the default value is
 * WingRight.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Falcon.UniversalAircraft
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum WingDamageLocations
    {
        WingRight,
        WingLeft,
        StabilizerVertical,
        StabilizerHorizontal,
        None
    }
}
