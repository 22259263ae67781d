/*
 * Three coalitions, serialized by Json.NET as names such as "Blue", not numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;

namespace Falcon.Factions
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum Coalition
    {
        Blue,
        Red,
        Neutral
    }
}
