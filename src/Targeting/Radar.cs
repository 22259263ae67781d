/*
 * Models one radar set attached to a target: each scan drops detections that no longer pass
 * IsDetectable, then adds every registered target that does. Detections and locks are mirrored
 * into static registries keyed by target, so other code can ask which radars see or lock a given
 * target; a registry entry is removed once its last radar leaves. ActivateRadar must be called
 * before ScanForTargets does anything, and DeactivateRadar clears all detections and the lock.
 * Initialize swaps in new RadarData and also clears detections and lock.
 */
using Falcon.Damage;
using Falcon.Utilities;
using Falcon.World;
using System.Collections.Generic;
using UnityEngine;

namespace Falcon.Targeting
{
    public class Radar
    {
        /// <summary>
        /// Holds radars between ActivateRadar and DeactivateRadar; ThreatWarning reads this list.
        /// </summary>
        public static List<Radar> ActiveRadars = new();
        public static Dictionary<Target, HashSet<Radar>> RadarTracking = new();
        public static Dictionary<Target, HashSet<Radar>> RadarLocked = new();

        /// <summary>
        /// Static scratch list, so removals happen after a set has been enumerated rather than
        /// during it.
        /// </summary>
        private static List<Target> toRemove = new();

        public RadarData Data { get; private set; } = new RadarData();
        public HashSet<Target> DetectedTargets = new HashSet<Target>();

        public bool IsActive { get; private set; }
        public Target LockedTarget { get; private set; }
        public Transform Transform { get; private set; }

        public bool IsLocked => LockedTarget != null;
        public Vector3 Position => Transform.position;
        public Vector3 Forward => Transform.forward;

        /// <summary>
        /// Counts from the last LockTarget call, whether or not that call locked.
        /// </summary>
        public float TimeSinceLastLock => Time.time - lastLockTime;
        private float lastLockTime;

        public Target OwnTarget { get; private set; }

        /// <summary>
        /// Constant false, so scans never run the terrain line-of-sight test.
        /// </summary>
        private const bool UseLineOfSight = false;

        public Radar(Target ownship, Transform transform)
        {
            // Drops a destroyed target from this radar's detections and from RadarTracking as soon
            // as it is destroyed, instead of waiting for the next scan.
            Damageable.OnAnythingDestroyed += (DestroyedEvent destroyedEvent) =>
            {
                if (destroyedEvent.Destroyed.Target != null)
                {
                    Target target = destroyedEvent.Destroyed.Target;
                    RemoveDetectedTarget(in target);
                }
            };

            // Without a separate antenna transform the radar sits and points with the ownship.
            Transform = transform != null ? transform : ownship.Transform;

            OwnTarget = ownship;
        }

        public void Initialize(RadarData data)
        {
            Data = data;
            ResetRadar();
        }

        public void ScanForTargets()
        {
            if (!IsActive)
                return;

            // A lock is released when its target stops being targetable, but not when the target
            // merely leaves detection.
            if (LockedTarget != null && !LockedTarget.IsTargetable)
            {
                UnlockTarget();
            }

            Vector3 ownPosition = Position;
            Vector3 ownForward = Forward;

            // Pruning first removes a target that fails the test this tick, and the add pass then
            // skips it for the same reason.
            PruneDetectedTargets(ownPosition, ownForward);

            foreach (Target target in TargetManagement.AllTargets)
            {
                if (IsDetectable(target, ownPosition, ownForward, UseLineOfSight))
                {
                    AddDetectedTarget(in target);
                }
            }
        }

        public bool IsTargetDetected(Target target)
        {
            return DetectedTargets.Contains(target);
        }

        public bool IsTargetLocked(Target target)
        {
            return LockedTarget == target;
        }

        public bool IsDetectable(Target target, Vector3 ownPosition, Vector3 ownForward, bool checkLineOfSight)
        {
            if (target == null)
                return false;

            if (!target.IsTargetable)
                return false;

            // Domain Both fails neither test, so air and surface types both pass.
            if (Data.Domain == SensorDomain.Air && !Target.IsAirTarget(target.TargetType))
                return false;

            if (Data.Domain == SensorDomain.Ground && !Target.IsSurfaceTarget(target.TargetType))
                return false;

            if (target == OwnTarget)
                return false;

            Vector3 targetPosition = target.Position;
            Vector3 targetForward = target.transform.forward;

            Vector3 directionTo = targetPosition - ownPosition;
            float distanceTo = Vector3.Distance(ownPosition, targetPosition);

            if (distanceTo > Data.MaxRange)
                return false;

            bool inFOV = true;
            // A field of view of 359 degrees or more is treated as all-round.
            if (Data.FieldOfView < 359f)
            {
                inFOV = Vector3.Angle(directionTo, ownForward) <= Data.FieldOfView / 2f;
            }

            if (!inFOV)
                return false;

            bool hasLOS = true;
            if (checkLineOfSight)
            {
                hasLOS = TerrainTools.HasLineOfSight(ownPosition, targetPosition, Data.MaxRange);
            }

            if (!hasLOS)
                return false;

            // Aspect angle is 0 when the target points straight at the radar and 180 when it
            // points straight away; the signature curve is sampled at this angle.
            float aspectAngle = Vector3.Angle(-targetForward, directionTo);

            float rcs = target.Signature.GetRadar(aspectAngle);
            if (rcs <= 0f)
                return false;

            // Detection range scales with the cross-section: with rcs 2 and EffectiveRange 5000, a
            // target at 8000 gives 4000 and is detected, while rcs 1 at the same distance gives
            // 8000 and is not. The check above keeps this division away from zero.
            return distanceTo / rcs <= Data.EffectiveRange;
        }

        public void ResetRadar()
        {
            toRemove.Clear();
            // Copied first because RemoveDetectedTarget changes DetectedTargets.
            toRemove.AddRange(DetectedTargets);

            foreach (Target target in toRemove)
            {
                RemoveDetectedTarget(in target);
            }

            toRemove.Clear();

            UnlockTarget();
        }

        private void PruneDetectedTargets(Vector3 ownPosition, Vector3 ownForward)
        {
            toRemove.Clear();

            foreach (Target target in DetectedTargets)
            {
                if (!IsDetectable(target, ownPosition, ownForward, UseLineOfSight))
                {
                    toRemove.Add(target);
                }
            }

            foreach (Target target in toRemove)
            {
                RemoveDetectedTarget(in target);
            }

            toRemove.Clear();
        }

        private void AddDetectedTarget(in Target target)
        {
            DetectedTargets.Add(target);

            if (!RadarTracking.ContainsKey(target))
                RadarTracking.Add(target, new HashSet<Radar>());
            // Adding the same radar twice leaves one entry, since the value is a set.
            RadarTracking[target].Add(this);
        }

        private void RemoveDetectedTarget(in Target target)
        {
            DetectedTargets.Remove(target);

            if (RadarTracking.ContainsKey(target))
            {
                RadarTracking[target].Remove(this);

                // Empty sets are removed, so a key in RadarTracking always means at least one
                // radar tracks that target.
                if (RadarTracking[target].Count == 0)
                    RadarTracking.Remove(target);
            }
        }

        /// <summary>
        /// With checkAgainstRadar false the lock succeeds without any detection test; locking a new
        /// target releases the previous lock's registry entry.
        /// </summary>
        public bool LockTarget(Target target, bool checkAgainstRadar)
        {
            if (OwnTarget == target)
                return false;

            bool targetIsDetected = true;
            bool didLock = false;

            if (checkAgainstRadar)
            {
                // Line of sight is not checked here either.
                targetIsDetected = IsDetectable(target, Position, Forward, false);
            }


            if (targetIsDetected)
            {
                // A failed attempt never reaches this, so it leaves the previous lock in place.
                UnlockTarget();
                LockedTarget = target;

                if (!RadarLocked.ContainsKey(target))
                    RadarLocked.Add(target, new HashSet<Radar>());
                RadarLocked[target].Add(this);

                didLock = true;
            }

            lastLockTime = Time.time;
            return didLock;
        }

        public void UnlockTarget()
        {
            if (LockedTarget == null)
                return;

            if (RadarLocked.ContainsKey(LockedTarget))
            {
                RadarLocked[LockedTarget].Remove(this);

                if (RadarLocked[LockedTarget].Count == 0)
                    RadarLocked.Remove(LockedTarget);
            }

            LockedTarget = null;
        }

        public void SetActive(bool shouldActivate)
        {
            if (shouldActivate)
                ActivateRadar();
            else
                DeactivateRadar();
        }

        public void ActivateRadar()
        {
            IsActive = true;
            ActiveRadars.Add(this);
        }

        public void DeactivateRadar()
        {
            IsActive = false;
            // Reset runs before removal from ActiveRadars and takes this radar out of both
            // registries.
            ResetRadar();
            ActiveRadars.Remove(this);
        }
    }
}
