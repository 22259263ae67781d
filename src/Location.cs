/*
 * Serializable XYZ position that converts implicitly to and from Vector3, so it can be passed
 * wherever a Vector3 is expected.
 */
using System;
using UnityEngine;

namespace Falcon
{
	[Serializable]
	public struct Location
	{
		public float X;
		public float Y;
		public float Z;

		public Location( float x, float y, float z )
		{
			X = x;
			Y = y;
			Z = z;
		}

		public Location( Vector3 vector )
		{
			X = vector.x;
			Y = vector.y;
			Z = vector.z;
		}

		public static implicit operator Vector3( Location l )
		{
			return new Vector3( l.X, l.Y, l.Z );
		}

		public static implicit operator Location( Vector3 v )
		{
			return new Location( v );
		}

		public static float Distance( Location a, Location b )
		{
			// Both arguments convert implicitly to Vector3 here.
			return Vector3.Distance( a, b );
		}
	}
}
