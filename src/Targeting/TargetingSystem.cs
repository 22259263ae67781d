/*
 * Base for unit targeting: subclasses supply Initialize, FindNewTarget and FindNewTargetPassive,
 * and this class runs them on two timers in FixedUpdate. The active search runs only while the
 * current target is missing or untargetable. The passive search runs on its own timer regardless
 * and may replace the current target. Both timers restart at random values, so many units do not
 * all search in the same physics step. OnSelectedNewTarget fires when an active search finds a
 * target, or when a passive search returns a different one, even null.
 */
using Falcon.Constants;
using Falcon.Vehicles;
using System.Collections.Generic;
using UnityEngine;

namespace Falcon.Targeting
{
    public abstract class TargetingSystem : MonoBehaviour
    {
        [Header("Generic")]
        [Tooltip("Time between targeting ticks.")]
        public float ResponseTime = 1f;
        [Tooltip("Longer time between targeting ticks. Typically used for checking for priority targets but can be used for anything.")]
        public float PassiveResponseTime = 3f;
        [Tooltip("Maximum targeting range allowable")]
        public float MaxRange = 2000f;
        [Space]
        [Tooltip("Prefer targeting units of this type.")]
        public TargetType PrioritizeType = TargetType.Vehicle;
        public bool CanTargetAircraft = false;
        public bool CanTargetVehicles = true;
        public bool CanTargetShips = false;
        public bool CanTargetStructures = false;

        /// <summary>
        /// Counts down in seconds of fixed time; each new wait is drawn between 0 and ResponseTime,
        /// so waits average half of it.
        /// </summary>
        private float cooldown = 0f;
        private float passiveCooldown = 0f;

        public System.Action<Target> OnSelectedNewTarget;

        private HashSet<TargetType> targetableTypes;

        protected abstract void Initialize();
        protected abstract Target FindNewTarget();
        protected abstract Target FindNewTargetPassive();

        public Target Target { get; private set; }
        public bool IsTargetValid { get => Target != null && Target.IsTargetable; }

        public Target Self { get; private set; }
        public string Faction { get => Self.Faction; }
        public Falcon.Factions.Coalition Coalition { get => Self.Coalition; }

        private void Awake()
        {
            // Takes the Target on this object or a parent; Faction and Coalition read through it,
            // so one must exist.
            Self = GetComponentInParent<Target>();

            cooldown = Random.Range(0, ResponseTime);
            passiveCooldown = Random.Range(0, PassiveResponseTime);

            targetableTypes = new();

            // Types are built before Initialize, so a subclass can already call CanTargetType
            // there.
            InitializeTargetableTypes();

            Initialize();
        }

        private void FixedUpdate()
        {
            cooldown -= Time.fixedDeltaTime;

            // The timer keeps running down while a valid target is held, so once its wait has
            // passed, a search starts on the first step after the target is lost.
            if (cooldown <= 0f && !IsTargetValid)
            {
                Target = FindNewTarget();
                cooldown = Random.Range(0, ResponseTime);
                if (Target != null)
                    OnSelectedNewTarget?.Invoke(Target);
            }

            passiveCooldown -= Time.fixedDeltaTime;

            if (passiveCooldown <= 0f)
            {
                passiveCooldown = Random.Range(0f, PassiveResponseTime);
                Target target = FindNewTargetPassive();
                // A passive result of null clears the current target and still fires the event,
                // with null.
                if (target != Target)
                {
                    Target = target;
                    OnSelectedNewTarget?.Invoke(Target);
                }
            }
        }

        public void ResetTargeting()
        {
            Target = null;
        }

        public bool CanTargetType(TargetType type)
        {
            return targetableTypes.Contains(type);
        }

        public bool IsSelf(Target target)
        {
            return target == Self;
        }

        public void LoadTargetingProperties(VehicleTargetingData data)
        {
            // Disabling the component stops FixedUpdate, and with it all searches.
            enabled = data.Enabled;
            PrioritizeType = data.PriorityType;
            ResponseTime = data.ResponseTime;
            PassiveResponseTime = data.PassiveResponseTime;
            MaxRange = data.MaxRange;
            CanTargetAircraft = data.CanTargetAircraft;
            CanTargetShips = data.CanTargetShips;
            CanTargetStructures = data.CanTargetStructures;
            CanTargetVehicles = data.CanTargetVehicles;

            // Rebuilt from the new flags; the timers keep their current values.
            targetableTypes.Clear();
            InitializeTargetableTypes();
        }

        private void InitializeTargetableTypes()
        {
            // Only these types ever pass CanTargetType; others, such as Rotary and Radar, are
            // never added.
            if (CanTargetAircraft)
            {
                targetableTypes.Add(TargetType.Fighter);
                targetableTypes.Add(TargetType.Attacker);
                targetableTypes.Add(TargetType.Bomber);
            }
            if (CanTargetVehicles)
            {
                targetableTypes.Add(TargetType.Armor);
                targetableTypes.Add(TargetType.Vehicle);
                targetableTypes.Add(TargetType.AAA);
                targetableTypes.Add(TargetType.SAM);
            }
            if (CanTargetShips)
                targetableTypes.Add(TargetType.Ship);
            if (CanTargetStructures)
                targetableTypes.Add(TargetType.Structure);
        }
    }
}
