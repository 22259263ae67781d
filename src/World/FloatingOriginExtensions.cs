/*
 * Converts positions between engine space and world space by adding or subtracting
 * FloatingOrigin.TotalOffset, so each undoes the other.
 */
using UnityEngine;

namespace Falcon.World
{
	public static class FloatingOriginExtensions
	{
		public static Vector3 ToWorldSpace( this Vector3 vector )
		{
			return vector + FloatingOrigin.TotalOffset;
		}

		public static Vector3 ToUnitySpace( this Vector3 vector )
		{
			return vector - FloatingOrigin.TotalOffset;
		}
	}
}
