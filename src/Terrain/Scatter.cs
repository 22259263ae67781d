using UnityEngine;

namespace Falcon.Terrain
{
    /// <summary>
    /// Holds the output of a perlin noise calculation. Can be used with a matrix calculation,
    /// or you can take the struct's members.
    /// </summary>
    public struct Scatter
    {
        /// <summary>
        /// Translation affect for a scatter.
        /// </summary>
        public Vector3 position;

        /// <summary>
        /// Rotation affect for a scatter. This is a quaternion, so use transform.rotation = rotation;
        /// </summary>
        public Quaternion rotation;

        /// <summary>
        /// Local scale for a scatter.
        /// </summary>
        public Vector3 scale;

        /// <summary>
        /// Constructor.
        /// </summary>
        public Scatter(Vector3 position, Quaternion rotation, Vector3 scale)
        {
            // This stores a position, rotation and local scale that can be applied directly to a
            // transform.
            this.position = position;
            this.rotation = rotation;
            this.scale = scale;
        }
    }
}
