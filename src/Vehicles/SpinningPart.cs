/*
 * Each Spin call rotates Part about its own axes by RotationSpeed, in Euler degrees, scaled by
 * deltaTime.
 */
using UnityEngine;

namespace Falcon.Vehicles
{
	public class SpinningPart
	{
		public Transform Part;
		public Vector3 RotationSpeed;

		public SpinningPart(Transform spinningPart, Vector3 rotationSpeed)
		{
			this.Part = spinningPart;
			this.RotationSpeed = rotationSpeed;
		}

		public void Spin(float deltaTime)
		{
			this.Part.Rotate(this.RotationSpeed * deltaTime, Space.Self);
		}
	}
}
