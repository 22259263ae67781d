/*
 * Twelve target types serialized as names; None is last, so default(TargetType) is Fighter, not
 * None.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Falcon.Targeting
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum TargetType
    {
        Fighter,
        Attacker,
        Bomber,
        Rotary,
        SAM,
        AAA,
        Radar,
        Armor,
        Vehicle,
        Structure,
        Ship,
        None
    }
}
