/*
 * Wraps Unity's Perlin noise, rescaling its output through a clamped Lerp to the range -1..1 and
 * sampling three offset rows for a vector.
 */
using UnityEngine;

namespace Falcon.Utilities
{
    public static class Perlin
    {
        public static float Noise(float x, float y)
        {
            float noise = Mathf.PerlinNoise(x, y);
            return Mathf.Lerp(-1.0f, 1.0f, noise);
        }

        //====================================================================================================================

        public static Vector3 NoiseVec3(float seed, float time)
        {
            Vector3 vec3 = Vector3.zero;
            // Using seed, seed+1 and seed+2 gives each axis its own noise row at the same time.
            vec3.x = Noise(seed, time);
            vec3.y = Noise(seed+1, time);
            vec3.z = Noise(seed+2, time);
            return vec3;
        }
    }
}
