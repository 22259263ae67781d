using UnityEngine;

namespace Falcon.Targeting
{
    /// <summary>
    /// Selects which target types a radar can detect.
    /// </summary>
    public enum SensorDomain
    {
        Air,
        Ground,
        Both
    }
}
