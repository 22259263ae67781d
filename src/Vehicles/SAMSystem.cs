/*
 * Fires missiles from a ground site at the targeting system's target and steers or aborts them.
 * Update accepts the target only when it is above MinAltitude over terrain and in line of sight,
 * counts down a randomized cooldown, and launches from the turret aimed most nearly at the target,
 * within a cap on missiles in flight. FixedUpdate prunes destroyed turrets and missiles, hands the
 * target to the turrets, and keeps guiding only missiles nearer to the site than the target. A
 * Damageable destruction calls StopGuidance, which halts both loops and clears the missiles'
 * targets.
 */
using Falcon.Damage;
using Falcon.Stores;
using Falcon.Targeting;
using Falcon.Utilities;
using System.Collections.Generic;
using UnityEngine;

namespace Falcon.Vehicles
{
    public class SAMSystem : MonoBehaviour
    {
        [Header("Firing properties")]
        public float LaunchDelay = 5f; // Duration between launches
        public bool VolleyFire = true; // If true, will volley multiple missiles at once
        /// <summary>
        /// Cap on missiles in flight when VolleyFire is set; without volley fire the cap is one.
        /// </summary>
        public int MaxConcurrentMissiles = 2;

        [Header("\"Radar\" properties")]
        public float MinAltitude = 500f; // Minimum target altitude

        public TargetingSystem TargetingSystem;
        public List<VehicleMissileTurret> MissileTurrets = new List<VehicleMissileTurret>();
        /// <summary>
        /// Missiles fired and still tracked; destroyed ones are pruned each physics step.
        /// </summary>
        public List<Munition> LaunchedMissiles = new List<Munition>();

        public Target Target;
        private float launchCooldown;
        /// <summary>
        /// Set by StopGuidance; from then on Update and FixedUpdate do nothing.
        /// </summary>
        private bool IsDestroyed;

        void Start()
        {
            Damageable dmg = GetComponent<Damageable>();
            if (dmg != null)
            {
                // The listener is added only when a Damageable is present, and it is removed in
                // OnDestroy.
                dmg.OnDestroyed.AddListener(StopGuidance);
            }
        }

        private void OnDestroy()
        {
            Damageable dmg = GetComponent<Damageable>();
            if (dmg != null)
            {
                dmg.OnDestroyed.RemoveListener(StopGuidance);
            }
        }

        float GetRandomLaunchDelay()
        {
            // Varies the delay by ±10%: a 5 second delay becomes 4.5 to 5.5 seconds.
            return (LaunchDelay * UnityEngine.Random.Range(0.9f, 1.1f));
        }

        void Update()
        {
            if (IsDestroyed)
                return;

            launchCooldown -= Time.deltaTime;

            if (TargetingSystem != null && TargetingSystem.Target != null)
            {
                // The target must be more than MinAltitude above the terrain under it, and visible
                // from 5 units above the site within the targeting range.
                float altitude = TerrainTools.GetHeightAboveTerrainAtPosition(TargetingSystem.Target.Position);
                bool hasLOS = TerrainTools.HasLineOfSight(transform.position + Vector3.up * 5f, TargetingSystem.Target.Position, TargetingSystem.MaxRange);

                // While Target stays null, including when the targeting system has a target that
                // fails the checks, the cooldown is reset every frame. The launch delay therefore
                // only runs down once a target qualifies.
                if (Target == null)
                {
                    launchCooldown = GetRandomLaunchDelay();    // Delay the first launch after a target is acquired
                }

                Target = (altitude > MinAltitude) && hasLOS ? TargetingSystem.Target : null;
            }
            else
            {
                Target = null;
            }

            // One missile per cooldown in either mode. Volley fire allows up to
            // MaxConcurrentMissiles in flight; otherwise a new launch waits until no tracked
            // missile remains.
            if (Target != null && launchCooldown < 0f)
            {
                if (VolleyFire)
                {
                    if (LaunchedMissiles.Count < MaxConcurrentMissiles)
                    {
                        FireOnActiveTarget();
                        launchCooldown = GetRandomLaunchDelay();
                    }
                }
                else
                {
                    if (LaunchedMissiles.Count < 1)
                    {
                        FireOnActiveTarget();
                        launchCooldown = GetRandomLaunchDelay();
                    }
                }
            }
        }

        void FixedUpdate()
        {
            if (IsDestroyed)
                return;

            // Update turrets with the target
            for (int i = MissileTurrets.Count - 1; i >= 0; i--)
            {
                if (MissileTurrets[i] == null)
                    MissileTurrets.RemoveAt(i);
            }

            foreach (VehicleMissileTurret turret in MissileTurrets)
            {
                turret.Target = Target;
            }

            // Update missiles with target
            for (int i = LaunchedMissiles.Count - 1; i >= 0; i--)
            {
                if (LaunchedMissiles[i] == null)
                    LaunchedMissiles.RemoveAt(i);
            }

            // Losing the target self-destructs every missile in flight.
            foreach (Munition missile in LaunchedMissiles)
            {
                if (Target == null)
                {
                    missile.SelfDestruct();
                    continue;
                }

                float distToMissile = Vector3.Distance(missile.transform.position, transform.position);
                float distToTarget = Vector3.Distance(transform.position, Target.Position);

                // A missile keeps guidance while it is nearer to the site than the target is. Once
                // it is farther, for example 4100 against 4000, it self-destructs.
                if (distToMissile < distToTarget)
                    missile.Target = Target;
                else
                {
                    missile.SelfDestruct();
                }
            }
        }

        public void StopGuidance()
        {
            IsDestroyed = true;
            foreach (Munition missile in LaunchedMissiles)
            {
                if (missile == null)
                    continue;

                missile.Target = null;
            }
            Debug.Log("STOP GUIDANCE");
        }

        public void FireOnActiveTarget()
        {
            // Turret choice needs Target set. With no armed turret, or a launch that returns
            // nothing, no missile is recorded, though the caller still resets the cooldown.
            VehicleMissileTurret turret = GetTurretWithBestBearingToPosition(Target.Position);
            if (turret != null)
            {
                Munition munition = turret.LaunchMunition();
                if (munition != null)
                {
                    LaunchedMissiles.Add(munition);
                }
            }
        }

        VehicleMissileTurret GetTurretWithBestBearingToPosition(Vector3 postion)
        {
            VehicleMissileTurret bestTurret = null;
            float bestAngle = float.MaxValue;
            foreach (VehicleMissileTurret turret in MissileTurrets)
            {
                // This is the angle between the turret's forward and the direction to the
                // position. The smallest angle among turrets with munitions wins, and null is
                // returned if none have any.
                float angle = Vector3.Angle(postion - turret.transform.position, turret.transform.forward);

                if (angle < bestAngle && turret.HasMunitions)
                {
                    bestTurret = turret;
                    bestAngle = angle;
                }
            }
            return (bestTurret);
        }
    }
}
