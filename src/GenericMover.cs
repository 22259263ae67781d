/*
 * Moves and spins its object at constant per-second world-space rates, scaled each frame by
 * Time.deltaTime.
 */
using UnityEngine;

namespace Falcon
{
	public class GenericMover : MonoBehaviour
	{
		public Vector3 Translate;
		public Vector3 Rotate;

		private void Update()
		{
			transform.Translate( Translate * Time.deltaTime, Space.World );
			transform.Rotate( Rotate * Time.deltaTime, Space.World );
		}
	}
}
