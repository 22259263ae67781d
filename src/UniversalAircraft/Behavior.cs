/*
 * Shared base for aircraft behaviour data: a type tag, elapsed time and a completion callback.
 */
using System;

namespace Falcon.UniversalAircraft
{
    public abstract class Behavior
    {
        public abstract BehaviorType Type { get; }
        public float TimeElapsed = 0;
        public Action OnCompleted;
    }
}
