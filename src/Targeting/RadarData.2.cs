using UnityEngine;

namespace Falcon.Targeting
{
    /// <summary>
    /// Tuning values a Radar reads for range, field of view and detectability.
    /// </summary>
    public class RadarData
    {
        public SensorDomain Domain = SensorDomain.Air;
        public float Detectability;
        public float MaxRange;
        public float EffectiveRange;
        public float FieldOfView;
        public float Sensitivity;
    }
}
