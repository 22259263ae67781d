/*
 * Six formation types; Json.NET stores names, so renaming a member breaks reading existing JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Falcon.Factions
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FormationType
    {
        Armor,
        Mechanized,
        AirDefense,
        AirDefenseMissile,
        AirDefenseGun,
        AirDefenseCombined
    }
}
