/*
 * Marks a game object as something sensors and weapons can target, and tracks its position,
 * velocity, signature and side. Enabling and disabling register and unregister it with
 * TargetManagement, but those calls do nothing while Faction is empty, so the object joins the
 * registry only once SetFaction gives it a named faction. Each physics step updates Velocity, from
 * the parent Rigidbody when there is one and otherwise from the change in position.
 * Floating-origin shifts adjust the stored position so that the jump is not read as motion.
 */
using Falcon.Factions;
using Falcon.Utilities;
using Falcon.World;
using UnityEngine;

namespace Falcon.Targeting
{
    public class Target : MonoBehaviour, IFriendOrFoe
    {
        [Tooltip("Used for special HUD markings.")]
        public bool IsImportant = false;

        [Tooltip("When true, no velocity will be calculated.")]
        public bool IsStatic = false;

        [Tooltip("Coalition applied this target on awake.")]
        public Coalition DefaultCoalition;
        public TargetType TargetType;
        public Signature Signature = new();
        public bool IsObjective = false;

        public bool IsCriticalHP = false;
        public bool IsDestroyed = false;

        [SerializeField] private Transform targetCenter;

        private Vector3 lastPosition = Vector3.zero;

        public Transform Transform { get; private set; }
        public Rigidbody Rigidbody { get; private set; }

        /// <summary>
        /// Radar detection, locks and GenericTargeting all go through this, so a disabled
        /// component, the critical-HP flag or destruction hides the target from them.
        /// </summary>
        public bool IsTargetable => enabled && !IsCriticalHP && !IsDestroyed;

        public Vector3 Position
        {
            get
            {
                if (!HasCustomCenter)
                    return Transform.position;

                return targetCenter.position;
            }
        }

        public Vector3 Velocity { get; private set; } = Vector3.zero;
        public string Faction { get; private set; } = "";
        public Coalition Coalition { get; private set; }
        public bool HasRigidbody { get; private set; }

        /// <summary>
        /// Every type except Structure counts as a unit.
        /// </summary>
        public bool IsUnit => TargetType != TargetType.Structure;
        public bool HasCustomCenter { get; private set; }
        /// <summary>
        /// Rotary is not included here, unlike in IsAirTarget.
        /// </summary>
        public bool HasPilot { get => TargetType == TargetType.Fighter || TargetType == TargetType.Attacker || TargetType == TargetType.Bomber; }

        private void Awake()
        {
            Transform = transform;
            // Searches this object and its parents, so a target on a child of the vehicle body
            // reports the body's velocity.
            Rigidbody = GetComponentInParent<Rigidbody>();
            HasRigidbody = Rigidbody != null;
            lastPosition = transform.position;
            Coalition = DefaultCoalition;
            HasCustomCenter = targetCenter != null;
        }

        private void OnEnable()
        {
            TargetManagement.RegisterTarget(this);
            FloatingOrigin.OnOriginShiftFinished += ShiftWithOrigin;
        }

        private void OnDisable()
        {
            TargetManagement.UnregisterTarget(this);
            FloatingOrigin.OnOriginShiftFinished -= ShiftWithOrigin;
        }

        private void FixedUpdate()
        {
            if (IsStatic) // Static things don't move - duh!
                return;

            if (!HasRigidbody && Time.fixedDeltaTime > Mathf.Epsilon)
            {
                // Example: moving 2 units during a 0.02 s step gives a velocity of 100 units per
                // second.
                Velocity = (Position - lastPosition) / Time.fixedDeltaTime;
                lastPosition = Position;
            }
            else
            {
                Velocity = Rigidbody.velocity;
            }
        }

        public void InitializeSignature(SignatureData data)
        {
            Signature.InitializeData(data);
        }

        public void SetFaction(JFaction faction)
        {
            // Unregistering first matters because removal finds the faction and coalition lists
            // from the current values; changing them while registered would leave the target in
            // the old lists.
            TargetManagement.UnregisterTarget(this);
            Faction = faction.Name;
            Coalition = faction.Coalition;
            TargetManagement.RegisterTarget(this);
        }

        /// <summary>
        /// Only applicable when targetCenter is not null
        /// </summary>
        public void SetTargetCenterPosition(Vector3 localPosition)
        {
            if (targetCenter != null)
                targetCenter.localPosition = localPosition;
        }

        /// <summary>
        /// Change the target center for this target.
        /// </summary>
        /// <param name="newCenter"> When null, sets custom target center off and unsets the field. </param>
        public void SetTargetCenter(Transform newCenter)
        {
            // Position reads HasCustomCenter, so it falls back to the transform's position once
            // the center is cleared.
            if (newCenter != null)
            {
                HasCustomCenter = true;
                targetCenter = newCenter;
            }
            else
            {
                HasCustomCenter = false;
                targetCenter = null;
            }
        }

        #region Generic Target Getters

        /// <summary>
        /// Rotary counts as air here; TargetManagement gives it a list when the first one registers.
        /// </summary>
        public static bool IsAirTarget(TargetType target)
        {
            return target == TargetType.Fighter || target == TargetType.Attacker || target == TargetType.Bomber || target == TargetType.Rotary;
        }

        public static bool IsSurfaceTarget(TargetType target)
        {
            return target == TargetType.SAM || target == TargetType.AAA || target == TargetType.Radar || target == TargetType.Armor || target == TargetType.Vehicle || target == TargetType.Structure || target == TargetType.Ship;
        }

        /// <summary>
        /// Radar sites count as anti-air alongside SAM and AAA.
        /// </summary>
        public static bool IsAntiAir(TargetType target)
        {
            return target == TargetType.SAM || target == TargetType.AAA || target == TargetType.Radar;
        }

        #endregion

        #region Private Methods

        private void ShiftWithOrigin(Vector3 offset)
        {
            // Keeping lastPosition in the same shifted frame as Position stops the shift from
            // showing up as a velocity spike.
            lastPosition += offset;
        }

        #endregion
    }
}
