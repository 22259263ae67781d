/*
 * Three unit sizes from Platoon to Battalion, serialized as JSON names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Falcon.Factions
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum UnitSize
    {
        Platoon,
        Company,
        Battalion
    }
}
