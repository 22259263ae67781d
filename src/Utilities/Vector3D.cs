/*
 * Double-precision position that is accumulated with Add and converted back to a float Vector3,
 * either as stored or shifted by World.FloatingOrigin.TotalOffset.
 */
using UnityEngine;

namespace Falcon.Utilities
{
    /// <summary>
    /// A mutable struct: Add changes the instance it is called on, so calling it on a copy, such as
    /// a value read from a property, leaves the original unchanged.
    /// </summary>
    public struct Vector3D
    {
        public double X;
        public double Y;
        public double Z;


        public Vector3D(Vector3 init)
        {
            X = init.x;
            Y = init.y;
            Z = init.z;
        }

        //====================================================================================================================

        public void Add(Vector3D pos)
        {
            X += pos.X;
            Y += pos.Y;
            Z += pos.Z;
        }

        //====================================================================================================================

        public void Add(Vector3 vector3)
        {
            X += vector3.x;
            Y += vector3.y;
            Z += vector3.z;
        }

        //====================================================================================================================

        public Vector3 ToVector3()
        {
            // The cast to float loses precision on large coordinates.
            return new Vector3((float)X, (float)Y, (float)Z);
        }

        //====================================================================================================================

        public Vector3 ToWorldSpace()
        {
            Vector3 offset = World.FloatingOrigin.TotalOffset;
            // Each coordinate is cast to float before the offset is added, so the sum is in float
            // precision.
            return new Vector3((float)X + offset.x, (float)Y + offset.y, (float)Z + offset.z);
        }

        //====================================================================================================================

        public Vector3 ToUnitySpace()
        {
            Vector3 offset = World.FloatingOrigin.TotalOffset;
            // Subtracting the offset is the inverse of ToWorldSpace: X 10000.5 with an offset x of
            // 10000 gives 0.5.
            return new Vector3((float)X - offset.x, (float)Y - offset.y, (float)Z - offset.z);
        }
    }
}
