using UnityEngine;

namespace Falcon.Vehicles
{
    /// <summary>
    /// Turns a turret toward AimPosition: the base traverses about its rest up axis and the barrels
    /// elevate about their rest right axis, each at its speed from the turret's motion data and
    /// within its limits. When idle the turret returns to rest.
    /// </summary>
    public class TurretAim : MonoBehaviour
    {
        [Tooltip("The barrels count as aimed when they point within this many degrees of the aim position.")]
        [SerializeField] private float aimedAngle = 2f;

        private VehicleTurretMotionData motion = new VehicleTurretMotionData();
        private Transform turretBase;
        private Transform barrels;
        private Quaternion baseRestRotation = Quaternion.identity;
        private Quaternion barrelsRestRotation = Quaternion.identity;
        /// <summary>
        /// Degrees from rest, positive to the right.
        /// </summary>
        private float traverse;
        /// <summary>
        /// Degrees from rest, positive up.
        /// </summary>
        private float elevation;

        public Vector3 AimPosition { get; set; }

        public bool IsIdle { get; set; } = true;

        public bool IsAimed { get; private set; }

        /// <summary>
        /// The barrel part of the vehicle model, or this turret's own transform when the model has
        /// none.
        /// </summary>
        public Transform Barrels => barrels != null ? barrels : transform;

        public void Initialize(VehicleTurretData turretData, GameObject vehicleModel)
        {
            motion = turretData.Motion;
            turretBase = FindModelPart(vehicleModel, turretData.Model.TurretBase);
            barrels = FindModelPart(vehicleModel, turretData.Model.Barrels);

            if (turretBase != null)
            {
                baseRestRotation = turretBase.localRotation;
            }
            if (barrels != null)
            {
                barrelsRestRotation = barrels.localRotation;
            }

            traverse = 0f;
            elevation = 0f;
            IsAimed = false;
        }

        /// <summary>
        /// The first transform in the model whose name starts with partName, as vehicle submeshes
        /// are found; null for an empty name or no match.
        /// </summary>
        public static Transform FindModelPart(GameObject model, string partName)
        {
            if (model == null || string.IsNullOrEmpty(partName))
            {
                return null;
            }

            foreach (Transform t in model.GetComponentsInChildren<Transform>())
            {
                if (t.name.StartsWith(partName))
                {
                    return t;
                }
            }

            return null;
        }

        private void FixedUpdate()
        {
            if (turretBase == null && barrels == null)
            {
                IsAimed = false;
                return;
            }

            float targetTraverse = 0f;
            float targetElevation = 0f;

            if (!IsIdle)
            {
                // Both angles are measured in the rest frame of the part that traverses: the
                // traverse about that part's pivot, the elevation from the barrels' pivot.
                Quaternion toRestFrame = Quaternion.Inverse(GetRestFrame());
                Vector3 fromBase = toRestFrame * (AimPosition - (turretBase != null ? turretBase.position : Barrels.position));
                Vector3 fromBarrels = toRestFrame * (AimPosition - Barrels.position);
                targetTraverse = Mathf.Atan2(fromBase.x, fromBase.z) * Mathf.Rad2Deg;
                targetElevation = Mathf.Atan2(fromBarrels.y, new Vector2(fromBarrels.x, fromBarrels.z).magnitude) * Mathf.Rad2Deg;
            }

            float deltaTime = Time.fixedDeltaTime;
            if (motion.IsTraverseLimited)
            {
                // A limited turret cannot turn through the back, so it moves the long way round
                // when it has to.
                targetTraverse = Mathf.Clamp(targetTraverse, -motion.LeftLimit, motion.RightLimit);
                traverse = Mathf.MoveTowards(traverse, targetTraverse, motion.TraverseSpeed * deltaTime);
            }
            else
            {
                // An unlimited turret takes the shorter way round.
                traverse += Mathf.MoveTowards(0f, Mathf.DeltaAngle(traverse, targetTraverse), motion.TraverseSpeed * deltaTime);
                traverse = Mathf.Repeat(traverse + 180f, 360f) - 180f;
            }

            targetElevation = Mathf.Clamp(targetElevation, -motion.Depression, motion.Elevation);
            elevation = Mathf.MoveTowards(elevation, targetElevation, motion.ElevationSpeed * deltaTime);

            if (turretBase != null)
            {
                turretBase.localRotation = baseRestRotation * Quaternion.Euler(0f, traverse, 0f);
            }
            if (barrels != null)
            {
                // Without a base of their own the barrels traverse as well.
                float barrelsTraverse = turretBase != null ? 0f : traverse;
                barrels.localRotation = barrelsRestRotation * Quaternion.Euler(-elevation, barrelsTraverse, 0f);
            }

            IsAimed = !IsIdle && Vector3.Angle(Barrels.forward, AimPosition - Barrels.position) <= aimedAngle;
        }

        private Quaternion GetRestFrame()
        {
            Transform part = turretBase != null ? turretBase : barrels;
            Quaternion rest = turretBase != null ? baseRestRotation : barrelsRestRotation;
            Quaternion parentRotation = part.parent != null ? part.parent.rotation : Quaternion.identity;
            return parentRotation * rest;
        }
    }
}
