/*
 * Represents a launcher store that carries a queue of munitions, an optional spawned model and a
 * set of mount points. SpawnModel or InitializeWithModel collect every child transform whose name
 * starts with Mount, and AttachStore hands those mounts out in turn to attached stores. AddWeapon
 * and ReleaseNextWeapon load and release munitions first in, first out. AttachToParent and
 * SpawnModel may be called in either order, since each places the model once both exist.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Falcon.Damage;
using Falcon.Stores;
using Falcon.Utilities;
using static Falcon.Constants.LayerIDs;
using Debris = Falcon.Utilities.Debris;
using System.Collections;

namespace Falcon.Weapons
{
    public class Launcher : IAttachable
    {
        public int LoadedWeaponCount => Weapons.Count;
        public GameObject Model;
        /// <summary>
        /// Holds the name of the most recently added munition, or is empty before any is added.
        /// </summary>
        public string LoadedWeaponName { get; private set; } = "";
        public int NumberOfMounts => mountPoints.Count;
        public bool HasFreeMounts => NumberOfMounts > LoadedWeaponCount;
        public bool HasHardpointAttach => false;
        public readonly int FireOrder = 1;   //0 = bombs, 1 = primary, 2 = Sam, 3 = secondary

        private Transform attachPoint;
        private Queue<Munition> Weapons = new Queue<Munition>();
        private List<Transform> mountPoints = new List<Transform>();


        private Transform parent;
        private Rigidbody rigidbody;
        private int attachedCount;

        public Launcher(int fireOrder)
        {
            // The only constructor always sets FireOrder, so the field's initializer value is
            // replaced.
            FireOrder = fireOrder;
        }

        public void AttachToParent(Transform parent)
        {
            this.parent = parent;
            rigidbody = parent.GetComponentInParent<Rigidbody>();
            if (Model != null)
            {
                Model.transform.SetParent(parent, false);

                if(attachPoint != null)
                {
                    // Offsets the model by the negative of the Attach child's local position, so
                    // that child, rather than the model root, meets the parent's origin.
                    Model.transform.localPosition = -attachPoint.localPosition;
                }
            }
        }

        public void AttachToHardpointParent(Transform parent)
        {
            AttachToParent(parent);
        }

        public void Jettison(Vector3 inheritedVelocity)
        {
            Debris.SeparateAndPhysicalize(Model, rigidbody, Debris.Effect.None, 0.1f);
        }

        public void AttachStore(IAttachable store, bool isHardpoint)
        {
            // Each call takes the next mount by attachedCount and wraps around: with three mounts,
            // the fifth store (index 4) goes to mount 1. With no mounts, every store goes to the
            // parent.
            Transform mount = GetMountPoint(attachedCount);

            // Hardpoint attachment is used only when the caller asks for it and the store supports
            // it; a Launcher itself reports false.
            if (isHardpoint && store.HasHardpointAttach)
            {
                store.AttachToHardpointParent(mount);
            }
            else
            {
                store.AttachToParent(mount);
            }

            attachedCount++;
        }

        public void Clear()
        {
            // The model is removed at the end of the frame, but munitions are destroyed
            // immediately, before the queue is emptied.
            if (Model != null) GameObject.Destroy(Model.gameObject);
            foreach (var m in Weapons)
            {
                GameObject.DestroyImmediate(m.gameObject);
            }
            Weapons.Clear();
        }

        public void AddWeapon(Munition weapon)
        {
            LoadedWeaponName = weapon.Name;
            Weapons.Enqueue(weapon);
        }

        public Munition PeekNextWeapon()
        {
            if (Weapons.Count > 0)
                return Weapons.Peek();

            return null;
        }

        public Munition ReleaseNextWeapon()
        {
            if (Weapons.Count > 0)
                return Weapons.Dequeue();

            return null; // Something went wrong!
        }

        public GuidanceType GetSignatureType()
        {
            // Looks up the last loaded weapon's name in the stores table; an unknown or empty name
            // reports no guidance.
            if (!StoresLoader.Stores.ContainsKey(LoadedWeaponName))
            {
                return GuidanceType.None;
            }

            return StoresLoader.Stores[LoadedWeaponName].GuidanceType;
        }

        public void InitializeWithModel(GameObject launcherModel)
        {
            if (launcherModel == null)
                return;

            Transform[] transforms = launcherModel.GetComponentsInChildren<Transform>();

            foreach (Transform t in transforms)
            {
                // Adds to any mounts already collected; SpawnModel clears the list, but this
                // method does not.
                if (t.name.StartsWith("Mount"))
                    mountPoints.Add(t);
            }
        }

        /// <summary>
        /// Mirrors each mount across the model's local x axis: the position's x is negated, and
        /// both axes are reflected off the plane whose normal is the model's right vector. Needs
        /// Model to be set.
        /// </summary>
        public void MirrorMounts()
        {
            foreach (Transform t in mountPoints)
            {
                Vector3 ltp = t.localPosition;
                ltp.x *= -1;
                t.localPosition = ltp;

                Vector3 rotatedForward = Vector3.Reflect(t.forward, Model.transform.right);
                Vector3 rotatedUp = Vector3.Reflect(t.up, Model.transform.right);
                t.rotation = Quaternion.LookRotation(rotatedForward, rotatedUp);
            }
        }

        // Spawns in the launcher model.
        public void SpawnModel(string modelPath)
        {
            if (modelPath.Length == 0)
                return;

            // Loads the resource twice, once to test that it exists and again to instantiate it. A
            // resource that is not a GameObject leaves Model null.
            if (Resources.Load(modelPath) != null)
            {
                Model = GameObject.Instantiate(Resources.Load(modelPath)) as GameObject;
                mountPoints.Clear();

                if (Model != null)
                {
                    attachPoint = Model.transform.Find("Attach");
                    
                    Transform[] transforms = Model.GetComponentsInChildren<Transform>();
                    foreach (Transform t in transforms )
                    {
                        if (t.name.StartsWith("Mount"))
                            mountPoints.Add(t);
                    }

                    if (parent != null)
                    {
                        AttachToParent(parent);
                    }
                }
            }
            else
            {
                Debug.LogError($"Could not load launcher from path {modelPath}");
            }
        }

        // Use during start to predict where weapons will actually hit, so that we can let TGP lock onto those targets.
        public (bool, RaycastHit) GetPredictedImpactPoint(Vector3 inheritedVelocity, float maxTime)
        {
            const float unguidedStepScaler = 10f;
            bool hasHit = false;
            // An empty launcher gives no hit, because PeekNextWeapon returns null then.
            var munition = PeekNextWeapon();
            if (munition == null)
                return (false, new RaycastHit());
            GameObject munitionObject = munition.gameObject;
            Vector3 position = munitionObject.transform.position;
            Vector3 velocity = inheritedVelocity;
            // With a 0.02 s fixed step the trace uses 0.2 s steps, so a maxTime of 10 gives at
            // most 50 movement and hit-detection steps. The loop stops at the first hit.
            float dt = Time.fixedDeltaTime * unguidedStepScaler;  // use a somewhat larger dt to speed up the trace.
            RaycastHit hit = new RaycastHit();

            for (float t = 0; t < maxTime && !hasHit; t += dt)
            {
                (position, velocity) = munition.CalculatedUnguidedMovement(position, velocity, dt, 0.975f);
                (hasHit, hit) = munition.RunHitDetection(position, velocity, dt);
                if (hasHit)
                {
                    hasHit = true;
                }
                else
                {
                    // On a miss the hit point tracks the latest traced position, so when time runs
                    // out the result is false with the last position reached.
                    hit.point = position;
                }
            }

            return (hasHit, hit);
        }

        private Transform GetMountPoint(int index)
        {
            if (mountPoints.Count <= 0)
                return parent;

            return mountPoints[index % mountPoints.Count];
        }
    }
}
