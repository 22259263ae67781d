/*
 * Missions expose only their MissionType through the Type property.
 */
using System;

namespace Falcon.UniversalAircraft
{
    public interface IMission
    {
        MissionType Type { get; }
    }
}
