/*
 * Preallocates a fixed number of inactive copies of a prefab and hands them out in strict
 * rotation. GetPooledObject does not check whether an instance is still active, so once every slot
 * has been handed out the oldest one is reused. Callers activate and deactivate the objects
 * themselves.
 */
using UnityEngine;

namespace Falcon.Utilities
{
    public class ObjectPool<T> where T : Component
    {
        private T[] spawnedObjects = null;
        private int lastUsedObject = 0;

        public T PrefabToPool { get; private set; }

        //====================================================================================================================

        public ObjectPool(T prefabToPool, int amount, bool hidePooledObjects = true)
        {
            PrefabToPool = prefabToPool;
            spawnedObjects = new T[amount];

            // Each copy is named with the prefab name plus its index and starts inactive;
            // HideInHierarchy keeps it out of the editor's hierarchy view.
            for (int i = 0; i < amount; i++)
            {
                T poolObject = GameObject.Instantiate(PrefabToPool);
                poolObject.name = string.Format("{0}{1}", PrefabToPool.name, i);
                poolObject.gameObject.SetActive(false);
                poolObject.gameObject.hideFlags = hidePooledObjects ? HideFlags.HideInHierarchy : HideFlags.None;

                spawnedObjects[i] = poolObject;
            }
        }

        //====================================================================================================================

        public void DestroyPooledObjects()
        {
            for(int i = 0; i < spawnedObjects.Length; ++i)
            {
                if(spawnedObjects[i] != null)
                {
                    Object.Destroy(spawnedObjects[i].gameObject);
                }
            }
            // The array is dropped after destroying, so this must be the last call on the pool.
            spawnedObjects = null;
        }

        //====================================================================================================================

        public void DisableAllObjects()
        {
            foreach (T poolObject in spawnedObjects)
            {
                poolObject.gameObject.SetActive(false);
            }
        }

        //====================================================================================================================

        public T GetPooledObject()
        {
            T poolObject = spawnedObjects[lastUsedObject];
            // The cursor wraps by modulo: with 3 objects the handed-out indices run 0, 1, 2, 0.
            lastUsedObject = (lastUsedObject + 1) % spawnedObjects.Length;
            return poolObject;
        }
    }
}
