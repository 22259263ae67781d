/*
 * A prefab pool that hands out only inactive instances and grows by one whenever all of them are
 * active. The linked list doubles as a rotation queue: each search moves inspected nodes to the
 * back, so the next search starts after the last object handed out. Returned objects stay inactive
 * until the caller enables them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Falcon.Utilities
{
    public class ObjectPoolActive<T> where T : Component
    {
        private LinkedList<T> spawnedObjects = null;
        private bool hidePooledObjects;

        public T PrefabToPool { get; private set; }

        //====================================================================================================================

        public ObjectPoolActive(T prefabToPool, int amount, bool hidePooledObjects = true)
        {
            PrefabToPool = prefabToPool;
            this.hidePooledObjects = hidePooledObjects;

            spawnedObjects = new LinkedList<T>();
            SpawnMoreInstances(amount);
        }

        //====================================================================================================================

        public void Clear()
        {
            // Destroys every instance and empties the list; the pool can be refilled afterwards
            // with SpawnMoreInstances.
            LinkedListNode<T> node = spawnedObjects.First;
            while(node != null)
            {
                if (node.Value != null)
                {
                    Object.Destroy(node.Value.gameObject);
                }

                node = node.Next;
            }
            spawnedObjects.Clear();
        }

        //====================================================================================================================

        public void SpawnMoreInstances(int amount)
        {
            for (int i = 0; i < amount; i++)
            {
                T poolObject = GameObject.Instantiate(PrefabToPool);
                poolObject.gameObject.SetActive(false);
                poolObject.gameObject.hideFlags = hidePooledObjects ? HideFlags.HideInHierarchy : HideFlags.None;

                spawnedObjects.AddLast(poolObject);
            }
        }

        //====================================================================================================================

        public T GetPooledObject()
        {
            bool found = false;
            T poolObject = null;

            // The count is read once, so each node is inspected at most once even though nodes are
            // moved to the back during the loop.
            int count = spawnedObjects.Count;
            for (int i = 0; i < count; ++i)
            {
                LinkedListNode<T> spawned = spawnedObjects.First;
                spawnedObjects.RemoveFirst();

                // An object counts as free only if it is itself inactive; activeSelf ignores
                // inactive parents.
                if (spawned.Value.gameObject.activeSelf == false)
                {
                    // Until the caller activates this object, it stays free, and a later call may
                    // return it again.
                    poolObject = spawned.Value;
                    spawnedObjects.AddLast(spawned);

                    found = true;
                    break;
                }
                else
                {
                    spawnedObjects.AddLast(spawned);
                }
            }

            // if all the pooled objects are active then spawn some new ones
            if (found == false)
            {
                // The pool grows by exactly one, so with 4 busy objects this call leaves 5.
                SpawnMoreInstances(1);

                // The new instance is already last, where a handed-out node goes.
                poolObject = spawnedObjects.Last.Value;
            }

            return poolObject;
        }
    }
}
