using System;

namespace Falcon.Stores
{
    /// <summary>
    /// One store loaded on one hardpoint.
    /// </summary>
    [Serializable]
    public struct LoadedStore
    {
        /// <summary>
        /// Which hardpoint this store is attached to.
        /// </summary>
        public int Station;

        /// <summary>
        /// Name of the store.
        /// </summary>
        public string Name;

        /// <summary>
        /// How many of this store to load
        /// </summary>
        [UnityEngine.Min(1)]
        public int Count;
    }
}
