/*
 * Serializable configuration for one radar: domain, mount point, range limits, detectability,
 * field of view and sensitivity, with inspector defaults.
 */
using UnityEngine;

namespace Falcon.Targeting
{
	[System.Serializable]
	public class RadarData
	{
		public SensorDomain Domain = SensorDomain.Air;
        public string Name = "Radar";
		public string MountPoint = "";
		public float MaxRange = 15000f;
		public float EffectiveRange = 8000f;
		public float Detectability = 1f;
		public float FieldOfView = 120f;
		public float Sensitivity;
	}
}
