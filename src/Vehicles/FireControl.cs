/*
 * Manages a vehicle's weapon selection and release. Launchers from the stores manager are grouped
 * by loaded weapon name into queues, one group is selected at a time, and each release takes the
 * front launcher of that group. Groups are rebuilt whenever the stores manager reports a new
 * loadout, and once in Start if not already loaded. Each frame, gun firing follows the owner's
 * weapon controls unless weight is on wheels. Launched munitions that need guidance from the
 * aircraft are fed the radar's locked target until they are destroyed.
 */
using System;
using System.Collections.Generic;
using Falcon.Game2.UI;
using Falcon.Stores;
using Falcon.Targeting;
using Falcon.UniversalAircraft;
using Falcon.Utilities;
using Falcon.Weapons;
using UnityEngine;

namespace Falcon.Vehicles
{
    public class FireControl : MonoBehaviour
    {
        public Gun Gun;
        [SerializeField] private StoresManagement StoresManagement;

        private bool areWeaponsLoaded;
        private List<WeaponGroup> weaponGroups = new List<WeaponGroup>();
        /// <summary>
        /// Index into weaponGroups; reset to 0 on every rebuild and wrapped by modulo when
        /// advancing.
        /// </summary>
        private int selectedGroupIndex;

        public Munition LastLaunchedMunition { get; private set; }

        /// <summary>
        /// Launched munitions with command, semi-active radar or laser guidance; Update retargets
        /// them each frame, and each is removed through its own OnDestroyed event.
        /// </summary>
        public List<Munition> SupportedWeapons { get; private set; } = new List<Munition>();

        public bool HasGun
        {
            get
            {
                return Gun != null;
            }
        }

        public bool HasWeapons { get { return weaponGroups.Count > 0; } }
        public UniAircraft OwnShip { get; private set; }
        public Radar OwnRadar
        {
            get
            {
                return OwnShip.Radar;
            }
        }

        private void Awake()
        {
            // Subscribed in Awake so that a loadout loaded before Start still rebuilds the groups.
            StoresManagement.OnLoadoutLoaded += ResetWeapons;
        }

        private void Start()
        {
            if (!areWeaponsLoaded)
            {
                ResetWeapons();
            }
            OwnShip = GetComponentInParent<UniAircraft>();
        }

        private void OnDestroy()
        {
            StoresManagement.OnLoadoutLoaded -= ResetWeapons;
        }

        private void Update()
        {
            // On the ground the gun is held silent, and no guidance targets are updated that
            // frame.
            if (OwnShip.LandingGear.IsWeightOnWheels && Gun != null)
            {
                Gun.IsFiring = false;
                return;
            }

            if (Gun != null)
            {
                Gun.IsFiring = OwnShip.WeaponControls.IsFiring;
            }

            foreach (Munition munition in SupportedWeapons)
            {
                // Command guidance gets the locked target with no further check. Semi-active radar
                // gets it only while the radar can detect it from its current position and
                // heading. Laser gets it only while terrain leaves a line of sight within the
                // radar's maximum range; otherwise the target is set to null.
                switch (munition.SeekerSignature)
                {
                    case GuidanceType.Command:
                        munition.SetTarget(OwnRadar.LockedTarget);
                        break;
                    case GuidanceType.SemiActiveRadar:
                        bool target_detectable = OwnRadar.IsDetectable(OwnRadar.LockedTarget, OwnRadar.Transform.position, OwnRadar.Transform.forward, true);
                        munition.SetTarget(target_detectable ? OwnRadar.LockedTarget : null);
                        break;
                    case GuidanceType.Laser:
                        bool target_hasLOS = OwnRadar.LockedTarget != null && TerrainTools.HasLineOfSight(OwnRadar.Transform.position, OwnRadar.LockedTarget.Position, OwnRadar.Data.MaxRange);
                        munition.SetTarget(target_hasLOS ? OwnRadar.LockedTarget : null);
                        break;
                }
            }
        }

        public string GetSelectedWeaponName()
        {
            if (weaponGroups.Count == 0)
                return "";
            return weaponGroups[selectedGroupIndex].Name;
        }

        public int GetSelectedWeaponCount()
        {
            if (weaponGroups.Count == 0)
                return 0;

            int count = 0;
            // Sums over the launchers still queued in the selected group; empty launchers are not
            // re-queued after release, so they drop out of the count.
            foreach (Launcher launcher in weaponGroups[selectedGroupIndex].Launchers)
            {
                count += launcher.LoadedWeaponCount;
            }
            return count;
        }

        public void SelectNextWeapon()
        {
            if (weaponGroups.Count == 0)
                return;
            if (!DoAnyWeaponsStillHaveAmmo())
                return;

            // Wraps around: with three groups, index 2 advances to 0.
            selectedGroupIndex = ++selectedGroupIndex % weaponGroups.Count;
            if (weaponGroups.Count > 0)
            {
                Debug.Log($"Selected {weaponGroups[selectedGroupIndex].Name}");
                FlightMessages2.AddMessage($"Selected {weaponGroups[selectedGroupIndex].Name}", FlightMessageType.Flight, 5);
            }
        }

        public bool DoAnyWeaponsStillHaveAmmo()
        {
            foreach (WeaponGroup group in weaponGroups)
            {
                // Only the front launcher is checked, relying on ReleaseWeapon dropping launchers
                // once they are empty.
                if (group.Launchers.Count > 0 && group.Launchers.Peek().LoadedWeaponCount > 0)
                    return true;
            }
            return false;
        }

        public Launcher GetSelectedLauncher()
        {
            if (weaponGroups.Count == 0)
                return null;
            if (weaponGroups[selectedGroupIndex].Launchers.Count == 0)
                return null;
            return weaponGroups[selectedGroupIndex].Launchers.Peek();
        }

        public GuidanceType GetSelectedSignatureType()
        {
            if (weaponGroups.Count <= 0)
                return GuidanceType.None;
            return weaponGroups[selectedGroupIndex].Signature;
        }

        public Munition GetActiveWeapon()
        {
            Launcher launcher = GetSelectedLauncher();
            if (launcher == null || launcher.LoadedWeaponCount <= 0)
                return null;
            return launcher.PeekNextWeapon();
        }

        public void ReleaseWeapon()
        {
            if (weaponGroups.Count == 0)
                return;
            if (weaponGroups[selectedGroupIndex].Launchers.Count == 0)
                return;

            // Releases are refused on the ground, matching the gun lock in Update.
            if (OwnShip.LandingGear.IsWeightOnWheels)
                return;

            // The launcher is taken off the front and, if it still has rounds, put on the back, so
            // releases alternate between launchers of the same group: with A and B each holding
            // two, the order is A, B, A, B.
            Launcher launcher = weaponGroups[selectedGroupIndex].Launchers.Dequeue();
            Munition weapon = launcher.ReleaseNextWeapon();
            if (weapon != null)
            {
                weapon.Launch(OwnShip.Rigidbody.GetPointVelocity(weapon.transform.position));
                FlightMessages2.AddMessage($"{weapon.Name} released", FlightMessageType.Flight, 5);
                if (weapon.SeekerSignature == GuidanceType.SemiActiveRadar ||
                    weapon.SeekerSignature == GuidanceType.Command ||
                    weapon.SeekerSignature == GuidanceType.Laser)
                {
                    // Each guided munition removes itself from SupportedWeapons when destroyed, so
                    // Update stops setting its target.
                    weapon.OnDestroyed += () => { SupportedWeapons.Remove(weapon); };
                    SupportedWeapons.Add(weapon);
                }
            }
            StoresManagement.RemoveStoreFromStation(weapon);
            if (launcher.LoadedWeaponCount > 0)
            {
                weaponGroups[selectedGroupIndex].Launchers.Enqueue(launcher);
            }
        }

        public void ReloadGun()
        {
            if (Gun != null)
            {
                Gun.ReloadAmmo();
            }
        }

        private void ResetWeapons()
        {
            weaponGroups.Clear();
            selectedGroupIndex = 0;
            // Sorting by FireOrder sets the order in which each group's queue is filled; two
            // launchers with the same FireOrder make SortedList.Add throw ArgumentException.
            SortedList<int, Launcher> fireOrder = new SortedList<int, Launcher>();
            foreach (Launcher launcher in StoresManagement.StationToLaunchers.Values)
            {
                fireOrder.Add(launcher.FireOrder, launcher);
            }
            Dictionary<string, WeaponGroup> fireGroups = new Dictionary<string, WeaponGroup>();
            // Launchers sharing a loaded weapon name share one group, so identical weapons on
            // several stations form a single selectable entry.
            foreach (Launcher launcher in fireOrder.Values)
            {
                if (!fireGroups.ContainsKey(launcher.LoadedWeaponName))
                {
                    fireGroups.Add(launcher.LoadedWeaponName, new WeaponGroup());
                }
                fireGroups[launcher.LoadedWeaponName].AddLauncher(launcher);
            }

            foreach (WeaponGroup item in fireGroups.Values)
            {
                weaponGroups.Add(item);
            }
        }
    }
}
