using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Falcon.Targeting
{
    /// <summary>
    /// Which domain a sensor can see, written as a string in JSON.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum SensorDomain
    {
        Air,
        Ground,
        All
    }
}
