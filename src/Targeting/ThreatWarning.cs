/*
 * Acts as a warning receiver for the owner of OwnRadar. Threats holds other active radars whose
 * emission reaches its position, and Missiles holds launched missiles guiding on its Target.
 * Refresh first drops entries that no longer qualify, then adds every radar and missile that does,
 * so both sets reflect the last call. Lock queries look only inside Threats, so a radar is
 * reported as locking only while it is also visible.
 */
using Falcon.Stores;
using Falcon.Utilities;
using System.Collections.Generic;
using UnityEngine;

namespace Falcon.Targeting
{
    public class ThreatWarning
    {
        public Radar OwnRadar;
        public bool IsActive;

        private const bool UseLineOfSight = false;

        public HashSet<Radar> Threats = new();
        public HashSet<Munition> Missiles = new();

        private List<Radar> toRemoveRadars = new();
        private List<Munition> toRemoveMissiles = new();

        public ThreatWarning(Radar ownRadar)
        {
            OwnRadar = ownRadar;
        }

        public void SetActive(bool shouldBeActive)
        {
            if (shouldBeActive)
                Activate();
            else
                Deactivate();
        }

        public void Activate()
        {
            IsActive = true;
        }

        public void Deactivate()
        {
            IsActive = false;
            Reset();
        }

        public void Refresh()
        {
            // Pruning and adding use the same tests, so an entry that failed is not added back in
            // the same call.
            PruneLostThreats();

            foreach (Radar radar in Radar.ActiveRadars)
            {
                if (IsRadarVisible(radar, UseLineOfSight))
                {
                    Threats.Add(radar);
                }
            }

            foreach (Munition munition in Munition.LaunchedMissiles)
            {
                if (IsMissileAThreat(munition, OwnRadar.OwnTarget))
                    Missiles.Add(munition);
            }
        }
        
        public void Reset()
        {
            Threats.Clear();
            toRemoveRadars.Clear();
            toRemoveMissiles.Clear();
        }

        public bool GetLockedThreats(ref List<Radar> lockedBy)
        {
            // The caller's list is cleared first, so it holds only this call's results.
            lockedBy.Clear();

            foreach (Radar radar in Threats)
            {
                if (radar.LockedTarget == OwnRadar.OwnTarget)
                    lockedBy.Add(radar);
            }

            return lockedBy.Count > 0;
        }

        public int GetNumberOfLockedThreats()
        {
            int numLocks = 0;

            foreach (Radar radar in Threats)
            {
                if (radar.LockedTarget == OwnRadar.OwnTarget)
                    numLocks++;
            }

            return numLocks;
        }

        public bool HasIRMissilesIncoming()
        {
            if (Missiles.Count == 0)
                return false;

            foreach (Munition munition in Missiles)
            {
                // Returns true at the first infrared-guided missile found.
                if (munition.SeekerSignature == GuidanceType.Infrared)
                    return true;
            }

            return false;
        }

        private void PruneLostThreats()
        {
            toRemoveRadars.Clear();

            foreach (Radar threat in Threats)
            {
                if (!IsRadarVisible(threat, UseLineOfSight))
                {
                    toRemoveRadars.Add(threat);
                }
            }

            foreach (Radar radar in toRemoveRadars)
            {
                Threats.Remove(radar);
            }

            toRemoveMissiles.Clear();

            foreach (Munition launchedMissile in Missiles)
            {
                if (!IsMissileAThreat(launchedMissile, OwnRadar.OwnTarget))
                    toRemoveMissiles.Add(launchedMissile);
            }

            foreach (Munition missile in toRemoveMissiles)
            {
                Missiles.Remove(missile);
            }
        }

        public static bool IsMissileAThreat(Munition missile, Target ownTarget)
        {
            // A missile counts only while it is live, aimed at this target, and its seeker is
            // tracking and not spoofed; a spoofed seeker drops it at the next refresh.
            return missile != null && !missile.HasExploded && missile.Target == ownTarget && missile.Seeker.IsTracking && !missile.Seeker.IsSpoofed;
        }

        private bool IsRadarVisible(Radar radar, bool checkLineOfSight)
        {
            if (radar.Transform == null)
                return false;

            if (radar == OwnRadar)
                return false;

            float dist = Vector3.Distance(radar.Position, OwnRadar.Position);
            // The other radar's facing decides the reach: anything within 0.6 times its field of
            // view of its forward axis (72 degrees for a 120-degree radar) counts as the main
            // lobe.
            bool inMainLobeRange = Vector3.Angle(OwnRadar.Position - radar.Position, radar.Forward) < radar.Data.FieldOfView * 0.6f;
            // Example: with EffectiveRange 10000 and Detectability 0.5, a radar is heard out to
            // 10000 in the main lobe and 2500 outside it.
            float maximumView = inMainLobeRange ? radar.Data.EffectiveRange * radar.Data.Detectability * 2f : radar.Data.EffectiveRange * radar.Data.Detectability * 0.5f;

            bool hasLOS = true;
            if (checkLineOfSight)
            {
                // Twice the emitter's MaxRange is passed as the ray length; with UseLineOfSight
                // false, neither Refresh nor pruning reaches this.
                hasLOS = TerrainTools.HasLineOfSight(OwnRadar.Position, radar.Position, radar.Data.MaxRange * 2f);
            }

            return hasLOS && dist <= maximumView;
        }
    }
}
