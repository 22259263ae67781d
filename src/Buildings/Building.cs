/*
 * Runs a building's destroy and repair cycle. When the linked Damageable reports destruction,
 * DestroyBuilding marks the building and any Target as destroyed. It then either swaps the intact
 * model for the ruin at once, or, with the animation on, leaves FixedUpdate to sink and tilt the
 * intact model until the ruin appears and the intact model hides. RepairBuilding restores both
 * models to the poses captured in Awake and revives the Damageable. AutoAssignReferences fills the
 * two model fields from child names.
 */
using Falcon.Constants;
using Falcon.Damage;
using Falcon.Targeting;
using Falcon.World;
using System;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.Events;


namespace Falcon.Buildings
{
    public class Building : MonoBehaviour, IAutoReferenceAssignable
    {
        /// <summary>
        /// Its OnDestroyed event is subscribed only while this component is enabled. When it is
        /// null, the building is destroyed only by a direct DestroyBuilding call, and
        /// GetNormalizedHP cannot be used.
        /// </summary>
        [SerializeField] private Damageable damage;
        [Tooltip("Should building destroyed model fall. When false, destruction is simple model swap.")]
        [SerializeField] private bool useDestructionAnimation = true;

        [Header("Destruction models")]
        [Tooltip("Model to use while the building is intact.")]
        [SerializeField] private GameObject visualModel;
        [Tooltip("Model to swap to when the building is destroyed.")]
        [SerializeField] private GameObject destroyedModel;

        /// <summary>
        /// Local poses captured in Awake and written back by RepairBuilding.
        /// </summary>
        private Vector3 visualStartPos = Vector3.zero;
        private Quaternion visualStartRot = Quaternion.identity;
        private Vector3 destroyedStartPos = Vector3.zero;
        private Quaternion destroyedStartRot = Quaternion.identity;

        /// <summary>
        /// Set in Awake to half the intact mesh's height, read from its renderer bounds extents,
        /// with 20 used when no MeshRenderer is found. The fall thresholds below scale with this
        /// value.
        /// </summary>
        private float buildingHeight = 20;
        private float fallingSpeed = 0;
        private float fallDistance = 0;
        private Vector3 fallRotation = Vector3.zero;

        /// <summary>
        /// Both models are required. With only one, the building never shows a ruin, whatever the
        /// animation setting.
        /// </summary>
        public bool HasDestroyedModel => visualModel != null && destroyedModel != null;

        [Header("Arena Repair Times")]
        [Tooltip("When true, buildings will not automatically repair at the end of a turn.")]
        public bool IsPersistent = false;

        public Action<Building> OnDestroyed;

        public bool IsDestroyed { get; private set; }

        /// <summary>
        /// For example, with extents.y of 10 the fall stops once fallDistance passes 15.
        /// </summary>
        private bool IsDestructionAnimationFinished => fallDistance > buildingHeight * 1.5f;

        public void Awake()
        {
            // The ruin starts hidden. It is shown either by DestroyBuilding or by the fall
            // reaching buildingHeight.
            if (HasDestroyedModel)
            {
                destroyedStartPos = destroyedModel.transform.localPosition;
                destroyedStartRot = destroyedModel.transform.localRotation;
                destroyedModel.gameObject.SetActive(false);
            }

            // visualModel is required, because it is read here without a null check.
            visualStartPos = visualModel.transform.localPosition;
            visualStartRot = visualModel.transform.localRotation;

            AddColliderToBuildingMesh(visualModel);
            if (HasDestroyedModel)
            {
                AddColliderToBuildingMesh(destroyedModel);
            }

            MeshRenderer meshRenderer = visualModel.GetComponentInChildren<MeshRenderer>();
            buildingHeight = meshRenderer != null ? meshRenderer.bounds.extents.y : 20;

            // Each building gets a random tilt of up to 2 degrees per second around X and Z,
            // applied while it falls.
            fallRotation.x = UnityEngine.Random.Range(-2.0f, 2.0f);
            fallRotation.z = UnityEngine.Random.Range(-2.0f, 2.0f);
        }

        private void OnEnable()
        {
            if (damage != null)
                damage.OnDestroyed.AddListener(DestroyBuilding);
        }

        private void OnDisable()
        {
            if (damage != null)
                damage.OnDestroyed.RemoveListener(DestroyBuilding);
        }

        public void FixedUpdate()
        {
            if (!useDestructionAnimation)
                return;

            // Nothing moves until the building is destroyed, and movement stops once the fall
            // passes one and a half heights.
            if (!IsDestroyed || IsDestructionAnimationFinished)
                return;

            if (IsDestroyed)
            {
                // A constant acceleration of 4 units per second squared. With a 0.02 s physics
                // step, speed rises by 0.08 per step. Distance and translation use the same speed,
                // so fallDistance matches the actual drop.
                fallingSpeed += 4.0f * Time.deltaTime;
                fallDistance += fallingSpeed * Time.deltaTime;
                visualModel.transform.Translate(Vector3.down * fallingSpeed * Time.deltaTime, Space.World);
                visualModel.transform.Rotate(fallRotation * Time.deltaTime);

                // The ruin appears after the intact model has dropped one height. The intact model
                // keeps falling for half a height more, then it is hidden.
                if (fallDistance > buildingHeight && HasDestroyedModel && !destroyedModel.gameObject.activeSelf)
                {
                    destroyedModel.gameObject.SetActive(true);
                }

                if (fallDistance >= buildingHeight * 1.5f)
                {
                    visualModel.gameObject.SetActive(false);
                }
            }
        }

        public void AutoAssignReferences()
        {
            var transforms = GetComponentsInChildren<Transform>();

            foreach (var child in transforms)
            {
                // Takes the first matching object in hierarchy order, including this object
                // itself. A child named "DestroyedModel" also matches "Model", so it can fill
                // visualModel if it comes first.
                if (visualModel == null && child.name.Contains("Model"))
                {
                    visualModel = child.gameObject;
                    if (visualModel != null) AutoAssign.Log(gameObject, visualModel.name, "Visual Model");
                }

                if (destroyedModel == null && child.name.Contains("Destroyed"))
                {
                    destroyedModel = child.gameObject;
                    if (destroyedModel != null) AutoAssign.Log(gameObject, child.name, "Destroyed Model");
                }

                // Stops scanning once both fields are set. Fields that were already assigned are
                // never replaced.
                if (visualModel != null && destroyedModel != null)
                {
                    break;
                }
            }

            AutoAssign.SetDirty(this);
        }

        public void DestroyBuilding()
        {
            IsDestroyed = true;

            var target = GetComponent<Target>();
            if (target != null)
                target.IsDestroyed = true;

            // The instant swap happens only when the animation is off. Otherwise FixedUpdate shows
            // the ruin later.
            if (HasDestroyedModel && !useDestructionAnimation)
            {
                visualModel.gameObject.SetActive(false);
                destroyedModel.gameObject.SetActive(true);
            }

            // Listeners run after the flags and any swap, so they see the destroyed state.
            OnDestroyed?.Invoke(this);
        }

        public void RepairBuilding()
        {
            // The intact model's pose and visibility are always restored; the ruined model's
            // only when it exists.
            IsDestroyed = false;

            //Animation
            fallingSpeed = 0;
            // Zeroing both values resets the animation, so the next destruction falls from rest
            // again.
            fallDistance = 0;

            visualModel.gameObject.SetActive(true);
            visualModel.transform.localPosition = visualStartPos;
            visualModel.transform.localRotation = visualStartRot;
            if (HasDestroyedModel)
            {
                destroyedModel.gameObject.SetActive(false);
                destroyedModel.transform.localPosition = destroyedStartPos;
                destroyedModel.transform.localRotation = destroyedStartRot;
            }

            // The Damageable is revived after the models are reset.
            if (damage != null)
                damage.Revive();

            var target = GetComponent<Target>();
            if (target != null)
                target.IsDestroyed = false;
        }

        public float GetNormalizedHP()
        {
            return damage.HitPointsNormalized;
        }

        private void AddColliderToBuildingMesh(GameObject mesh)
        {
            // Puts the model on the building layer and adds a MeshCollider that uses the road
            // material from the GameMaterials resource.
            mesh.layer = LayerIDs.Building.ID;
            MeshCollider collider = mesh.AddComponent<MeshCollider>();
            var gameMaterials = Resources.Load<MaterialLibrary>("GameMaterials");
            collider.sharedMaterial = gameMaterials.road;
        }
    }
}
