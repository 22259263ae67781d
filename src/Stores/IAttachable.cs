using UnityEngine;

namespace Falcon.Stores
{
    /// <summary>
    /// A store that can be fitted to a parent object and dropped.
    /// </summary>
    public interface IAttachable
    {
        /// <summary>
        /// Tells whether the store has a hardpoint to attach with.
        /// </summary>
        bool HasHardpointAttach { get; }

        /// <summary>
        /// Attach this store to another object. Used after equipping the store.
        /// </summary>
        void AttachToParent(Transform parent);

        /// <summary>
        /// Attach this store with its stored hardpoint to a transform.
        /// </summary>
        void AttachToHardpointParent(Transform parent);

        /// <summary>
        /// Jettison this store from its attached parent.
        /// </summary>
        void Jettison(Vector3 inheritedVelocity);
    }
}
