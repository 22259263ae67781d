/*
 * One trail point that records its spawn time and lifetime and drifts by a noise-based velocity
 * plus the environment's wind.
 */
using Falcon.Utilities;
using Falcon.World;
using UnityEngine;


public class SuperTrailPoint
{
    public Vector3 position;
    public Vector3 velocity;
    public bool IsDead
    {
        get { return Time.time - startTime > life; }
    }
    private float life;
    private float startTime;

    public SuperTrailPoint(Vector3 position, float timeToLive, float seed)
    {
        this.position = position;
        life = timeToLive;
        startTime = Time.time;
        velocity = Perlin.NoiseVec3(seed, startTime * 3) * 1;
    }

    public void Update(float deltaTime)
    {
        // Wind is read on every step, so a change in wind also moves points that already exist.
        position += (velocity + Environment.Instance.WindVelocityMS) * deltaTime;


    }
}
