/*
 * Base for every spawnable store. InitializeStore looks up the store's StoreData by name,
 * instantiates its model under this object and finds the attach points among its children. It then
 * sets up the scaling and the visibility dot and passes the data to the subclass's
 * InitializeSubStore. The attach methods reparent the store so a named attach point lands on the
 * parent's origin. PhysicalizeStore gives subclasses a Rigidbody and capsule collider for free
 * fall.
 */
using Falcon.Effects.Visibility;
using System;
using UnityEngine;

namespace Falcon.Stores
{
    public abstract class Store : MonoBehaviour, IAttachable
    {
        [Header("Store")]
        [SerializeField] protected ParticleSystem VisibleDot;

        /// <summary>
        /// A default instance until InitializeStore replaces it with the loaded entry.
        /// </summary>
        public StoreData StoreData { get; private set; } = new StoreData();

        protected Transform[] childTransforms = Array.Empty<Transform>();

        public abstract void Jettison(Vector3 inheritedVelocity);

        protected SmartScaling Scaling { get; private set; }
        protected GameObject Model { get; private set; }

        private Transform attachPoint;
        private Transform hardpointAttachPoint;
        public bool HasHardpointAttach => hardpointAttachPoint != null;

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for an unknown name. ApplyStoreData
        /// must run before InitializeSubStore so child transforms can be found.
        /// </summary>
        public void InitializeStore(string storeName)
        {
            StoresLoader.LoadAllStoresSafe();
            StoreData = StoresLoader.Stores[storeName];
            ApplyStoreData(StoreData.Store);
            InitializeSubStore(StoreData);
        }

        #region Attachment
        public void AttachToParent(Transform parent)
        {
            transform.SetParent(parent, false);

            // lock into attachment point
            if (attachPoint != null)
            {
                // The inverse of the attach point's local pose, applied to the origin, moves the
                // store so that point sits on the parent's origin. An attach point at (0, 0.2, 0)
                // with no rotation gives a local position of (0, -0.2, 0). Scale is ignored.
                Matrix4x4 attachMatrix = Matrix4x4.TRS(attachPoint.localPosition, attachPoint.localRotation, Vector3.one).inverse;
                Vector3 localPosition = attachMatrix.MultiplyPoint(Vector3.zero);
                transform.localPosition = localPosition;
                transform.localRotation = Quaternion.Inverse(attachPoint.localRotation);
            }
        }

        public void AttachToHardpointParent(Transform parent)
        {
            transform.SetParent(parent, false);

            // lock into attachment point
            if (hardpointAttachPoint != null)
            {
                Matrix4x4 attachMatrix = Matrix4x4.TRS(hardpointAttachPoint.localPosition, hardpointAttachPoint.localRotation, Vector3.one).inverse;
                Vector3 localPosition = attachMatrix.MultiplyPoint(Vector3.zero);
                transform.localPosition = localPosition;
                transform.localRotation = Quaternion.Inverse(hardpointAttachPoint.localRotation);
            }
        }
        #endregion

        public void EnableVisibilityEnhancement()
        {
            Scaling.enabled = true;
            VisibleDot.Play();
        }

        public void DisableVisibilityEnhancement()
        {
            Scaling.enabled = false;
            VisibleDot.Stop();
        }

        protected Rigidbody PhysicalizeStore(Vector3 inheritedVelocity)
        {
            Rigidbody rb = gameObject.AddComponent<Rigidbody>();
            rb.mass = StoreData.Store.Mass;
            rb.velocity = inheritedVelocity;
            rb.useGravity = true;
            rb.drag = 0.5f;

            CapsuleCollider capsuleCollider = gameObject.AddComponent<CapsuleCollider>();
            capsuleCollider.direction = 2; // Z axis
            capsuleCollider.radius = StoreData.Store.Diameter * 0.5f;
            capsuleCollider.height = StoreData.Store.Length;

            // Recomputed after the capsule is added so the inertia reflects the new collider.
            rb.ResetInertiaTensor();

            return rb;
        }

        /// <summary>
        /// Linear search returning the first name match, which can be this object itself; it
        /// returns null for no match or before the model is loaded.
        /// </summary>
        protected Transform GetChildTransform(string childName)
        {
            foreach (var childTransform in childTransforms)
            {
                if (childTransform.name == childName)
                    return childTransform;
            }

            return null;
        }

        protected abstract void InitializeSubStore(StoreData storeData);

        private void ApplyStoreData(StoreProperties props)
        {
            var modelObject = Resources.Load(props.ModelPath);
            if (modelObject)
            {
                name = props.Name;
                Model = Instantiate(modelObject, transform, false) as GameObject;

                // A snapshot taken after the model is instantiated; children added later are not
                // searchable.
                childTransforms = GetComponentsInChildren<Transform>();
                attachPoint = GetChildTransform(props.AttachName);
                hardpointAttachPoint = GetChildTransform(props.HardpointAttachName);

                ParticleSystem.MainModule main = VisibleDot.main;
                main.startColor = props.Color;

                Scaling = Model.AddComponent<SmartScaling>();
                Scaling.enabled = false;
                Scaling.ActiveMethod = SmartScaling.Method.Chihirobelmo;
                Scaling.SetScalingTransform(Model.transform);

                // Longest dimension plus 1.5: the default 2.25 m length gives 3.75.
                GetComponent<Viewable>().MinimumDistance = Mathf.Max(props.Length, props.Diameter) + 1.5f;
            }
            else
                Debug.LogError("Could not find model at path " + props.ModelPath);
        }
    }
}
