/*
 * Wobbles this object's local rotation each frame with Perlin noise, one noise channel per axis,
 * from a random seed chosen in Awake.
 */
using UnityEngine;

namespace Falcon.Effects
{
    public class JitterRotation : MonoBehaviour
    {
        public Vector3 Strength = new Vector3(5, 5, 0);
        public float Speed = 10.0f;

        /// <summary>
        /// Random per instance so that several jittering objects do not move in step.
        /// </summary>
        private float seed;

        private Vector3 jitter = Vector3.zero;

        void Awake()
        {
            seed = UnityEngine.Random.Range(0.0f, 1000.0f);
        }

        void Update()
        {
            jitter.x = Mathf.PerlinNoise(seed, Time.time * Speed);
            // The multiplier works out to half of Strength, and PerlinNoise returns about 0 to 1,
            // so each angle stays near 0 to Strength/2, for example 0 to 2.5 degrees with the
            // default 5.
            jitter.x *= Strength.x - (Strength.x * 0.5f);

            // Different seed multiples decorrelate the three axes.
            jitter.y = Mathf.PerlinNoise(seed * 2, Time.time * Speed);
            jitter.y *= Strength.y - (Strength.y * 0.5f);

            jitter.z = Mathf.PerlinNoise(seed * 3, Time.time * Speed);
            jitter.z *= Strength.z - (Strength.z * 0.5f);

            // Overwrites the whole local rotation each frame, so any other local rotation on this
            // transform is lost.
            transform.localEulerAngles = jitter;
        }
    }
}
