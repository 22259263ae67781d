/*
 * Two turn strengths, Lazy and Hard; Lazy is the default value.
 */
using System;

namespace Falcon.UniversalAircraft
{
    public enum TurnStrength
    {
        Lazy,
        Hard
    }
}
