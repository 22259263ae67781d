/*
 * Holds one point of an exhaust trail. The point drifts each update with a fixed velocity, set at
 * spawn, plus the current wind. It dies once its age on Time.time passes the configured lifetime.
 */
using Falcon.Utilities;
using UnityEngine;

namespace Falcon.Effects
{
    public class FalconTrailPoint
    {  
        public Vector3 Position { get; set; }

        public float TimeSinceStart
        {
            get { return Time.time - startTime; }
        }

        public bool IsDead
        {
            get 
            {
                // The age is measured from construction, so a point's lifetime is tied to scaled
                // game time.
                return (Time.time - startTime) > timeToLive; 
            }
        }

        private float timeToLive;
        private float startTime;
        private Vector3 velocity = Vector3.zero;

        public FalconTrailPoint(Vector3 position, Vector3 inheritedVelocity, FalconTrailPointParams pointParams)
        {
            Position = position;
            timeToLive = pointParams.TimeToLive;
            startTime = Time.time;

            // Perlin noise is sampled from the segment's seed and spawn time times Eccentricity,
            // so points spawned close in time get similar offsets.
            var rand = Perlin.NoiseVec3(pointParams.Seed, startTime * pointParams.Eccentricity);
            rand *= pointParams.Randomization;

            // The velocity is fixed at spawn; later changes to the emitter's speed do not affect
            // this point.
            velocity = inheritedVelocity + rand;
        }

        public void UpdatePosition(Vector3 wind, float deltaTime)
        {
            // Plain Euler step: a point with velocity (0,0,-30), wind (5,0,0) and a deltaTime of
            // 0.1 moves by (0.5,0,-3).
            Position += (velocity + wind) * deltaTime;
        }
    }
}
