/*
 * Two vehicle turret kinds, Gun and Missile, serialized as JSON names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Falcon.Vehicles
{
    [JsonConverter(typeof(StringEnumConverter))] 
    public enum VehicleTurretType
    {
        Gun,
        Missile
    }
}
