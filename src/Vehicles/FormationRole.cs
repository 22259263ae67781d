/*
 * Four formation roles serialized as names; None is last, so default is Hunt.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Falcon.Vehicles
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FormationRole
    {
        Hunt,
        Capture,
        Defend,
        None
    }
}
