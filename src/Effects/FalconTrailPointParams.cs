/*
 * Serializable per-point trail parameters; Seed is hidden in the Inspector, so only the other
 * three are edited there.
 */
using System;
using UnityEngine;

namespace Falcon.Effects
{
    [Serializable]
    public struct FalconTrailPointParams
    {
        public float TimeToLive;
        
        public float Eccentricity;
        
        public float Randomization;

        [HideInInspector]
        public float Seed;
    }
}
