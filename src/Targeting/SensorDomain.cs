/*
 * Radar detection domain, written to JSON by name; All equals Both.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;

namespace Falcon.Targeting
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum SensorDomain
    {
        Air,
        Ground,
        Both,
        All = Both
    }
}
