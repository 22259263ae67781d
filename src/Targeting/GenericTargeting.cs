/*
 * Picks a target for a unit from the colliders a sphere overlap finds around it, and serves as the
 * concrete strategy behind TargetingSystem's two timed ticks. FindNewTarget gathers every eligible
 * target within MaxRange and picks one at random, preferring PrioritizeType. FindNewTargetPassive
 * keeps the current target unless it has left range or a PrioritizeType target is available. Both
 * reuse one static collider buffer and the two lists created in Initialize, and clear them on each
 * call.
 */
using Falcon.Constants;
using System.Collections.Generic;
using UnityEngine;

namespace Falcon.Targeting
{
    public class GenericTargeting : TargetingSystem
    {
        /// <summary>
        /// Shared by every instance; OverlapSphereNonAlloc fills at most these 64 slots, so
        /// colliders beyond that count are not seen.
        /// </summary>
        private static Collider[] foundColliders = new Collider[64];

        private List<Target> allTargets;
        private List<Target> priorityTargets;

        protected override void Initialize()
        {
            allTargets = new();
            priorityTargets = new();
        }

        protected override Target FindNewTarget()
        {
            allTargets.Clear();
            priorityTargets.Clear();
            {
                int count = GetAllCollidersInRange(ref foundColliders);

                for (int i = 0; i < count; i++)
                {
                    // A target with several colliders in range is added once per collider, which
                    // makes it that much more likely to be picked below.
                    Target target = foundColliders[i].GetComponentInParent<Target>();

                    if (IsTargetable(target))
                    {
                        if (target.TargetType == PrioritizeType)
                            priorityTargets.Add(target);

                        allTargets.Add(target);
                    }
                }
            }

            Target chosenTarget = null;

            // A non-empty priority list wins outright; otherwise any eligible target may be
            // picked, and null comes back when nothing qualified.
            if (priorityTargets.Count > 0)
                chosenTarget = priorityTargets[Random.Range(0, priorityTargets.Count)];
            else if (allTargets.Count > 0)
                chosenTarget = allTargets[Random.Range(0, allTargets.Count)];

            return chosenTarget;
        }

        protected override Target FindNewTargetPassive()
        {
            // After this reset Target is null, so the scan below is skipped and null is returned.
            if (Target != null && Vector3.Distance(transform.position, Target.Position) > MaxRange)
                ResetTargeting();

            Target chosenTarget = Target;
            {
                // Scans only when the current target is not already of the preferred type;
                // otherwise the current target is kept.
                if (Target != null && Target.TargetType != PrioritizeType)
                {
                    priorityTargets.Clear();

                    int count = GetAllCollidersInRange(ref foundColliders);

                    for (int i = 0; i < count; i++)
                    {
                        Target target = foundColliders[i].GetComponentInParent<Target>();

                        if (IsTargetable(target))
                        {
                            if (target.TargetType == PrioritizeType)
                                priorityTargets.Add(target);
                        }
                    }

                    if (priorityTargets.Count > 0)
                        chosenTarget = priorityTargets[Random.Range(0, priorityTargets.Count)];
                }
            }

            return chosenTarget;
        }

        private int GetAllCollidersInRange(ref Collider[] colliders)
        {
            return Physics.OverlapSphereNonAlloc(transform.position, MaxRange, colliders, LayerIDs.Hitbox.Mask | LayerIDs.Aircraft.Mask);
        }

        private bool IsTargetable(Target target)
        {
            if (target == null)
            {
                Debug.LogWarning(name + ": IsTargetable - Target was null!");
                return false;
            }

            // Rejects types this unit cannot attack, its own Target, its own coalition and
            // neutrals.
            return CanTargetType(target.TargetType) && !IsSelf(target) && target.Coalition != Coalition && target.Coalition != Factions.Coalition.Neutral;
        }
    }
}
