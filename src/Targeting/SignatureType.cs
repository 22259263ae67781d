/*
 * Seven signature kinds, None first; Json.NET writes names, so JSON holds "Infrared", not 1.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Falcon.Targeting
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum SignatureType
    {
        None,
        Infrared,
        Radar,
        Radiation,
        Visual,
        Laser,
        Command
    }
}
