/*
 * Keeps an aircraft's behaviors as a stack whose top is the active one. Starting a behavior pushes
 * it over the current one. Finishing pops it, runs its completion callback and resumes whatever
 * lies beneath. When the stack empties, an idle orbit at the aircraft's current height is pushed
 * so that an active behavior exists.
 */
using UnityEngine;

namespace Falcon.UniversalAircraft
{
    public class Behaviors
    {
        public BehaviorType ActiveType => ActiveBehavior.Type;

        /// <summary>
        /// Peek throws on an empty stack, which can happen only when ownship is null, since only
        /// then is no idle orbit pushed.
        /// </summary>
        public Behavior ActiveBehavior => behaviors.Peek();

        private System.Collections.Generic.Stack<Behavior> behaviors = new System.Collections.Generic.Stack<Behavior>();
        private UniAircraft ownship;

        public Behaviors(UniAircraft ownship)
        {
            this.ownship = ownship;
            EnsureNonEmptyStack();
        }

        public void Reset()
        {
            // Callbacks are cleared rather than invoked, so a reset completes nothing.
            foreach(Behavior b in behaviors)
            {
                b.OnCompleted = null;
            }

            behaviors.Clear();
            EnsureNonEmptyStack();
        }

        public void StartNewBehavior(Behavior behaviorToStart)
        {
            if(UniPilot.ShowDebug)
            {
                Debug.Log($"{ownship.name}: Starting {behaviorToStart.Type}");
            }

            behaviors.Push(behaviorToStart);

            if(UniPilot.ShowDebug)
            {
                switch(behaviorToStart.Type)
                {
                    // ActiveBehavior is the behavior just pushed, so these casts match its type.
                    case BehaviorType.Pursuit: Debug.Log($"{ownship.name}: Starting pursuit on {(ActiveBehavior as BehaviorPursuit).Target.name}."); break;
                    case BehaviorType.Break: Debug.Log($"{ownship.name}: Breaking!"); break;
                    case BehaviorType.IdleOrbit: Debug.Log($"{ownship.name}: Going idle."); break;
                    case BehaviorType.FlyWaypoints: Debug.Log($"{ownship.name}: Flying path."); break;
                    case BehaviorType.Dogfight: Debug.Log($"{ownship.name}: Dogfighting {(ActiveBehavior as BehaviorDogfight).Target.name}."); break;
                    default: Debug.Log($"{ownship.name}: Starting {behaviorToStart.Type} (DEFAULT)"); break;
                }
            }
        }

        public Behavior FinishActiveBehavior()
        {
            Behavior behavior = behaviors.Pop();
            if(UniPilot.ShowDebug)
            {
                Debug.Log($"{ownship.name}: Finished {behavior.Type}");
            }

            // The callback is cleared after one call so that it cannot fire again.
            behavior.OnCompleted?.Invoke();
            behavior.OnCompleted = null;

            EnsureNonEmptyStack();
            return ActiveBehavior;
        }

        private void EnsureNonEmptyStack()
        {
            if(behaviors.Count == 0 && ownship != null)
            {
                behaviors.Push(new BehaviorIdleOrbit(ownship.transform.position.y));
            }
        }
    }
}
