/*
 * Runs a missile launcher on a vehicle. InitializeTurret builds a Launcher from the vehicle model
 * and fills every mount. FixedUpdate refills free mounts on a timer and points the aim at Target,
 * and LaunchMunition releases the next loaded munition. The reload timer and remaining stock live
 * in a private ReloadInfo.
 */
using FMODUnity;
using Falcon.Stores;
using UnityEngine;
using Falcon.Targeting;
using Falcon.Weapons;

namespace Falcon.Vehicles
{
    public class VehicleMissileTurret : MonoBehaviour
    {
        [Header("Required References")]
        [SerializeField] private TurretAim aim;
        [SerializeField] private TargetingSystem targetingSystem;
        [SerializeField] private StudioEventEmitter launchAudio;

        [Header("DEBUG")]
        public Target Target;

        private VehicleTurretLauncherData launcherData;

        private string munitionName = "";
        private Launcher launcher;

        public int MunitionCount
        {
            get
            {
                if(launcher == null)
                {
                    return 0;
                }

                return launcher.LoadedWeaponCount;
            }
        }

        public bool HasMunitions
        {
            get
            {
                return launcher != null && launcher.LoadedWeaponCount > 0;
            }
        }

        private class ReloadInfo
        {
            /// <summary>
            /// Ammo −1 means unlimited stock. Otherwise each reload spends one, and at 0 reloading
            /// stops; with ReloadCount 2, two munitions are restocked after the initial load.
            /// </summary>
            public bool UsesAmmo => Ammo > -1;
            public bool CanReload => !UsesAmmo || Ammo > 0;

            public float Cooldown = 1f;
            public int Ammo = -1;
        }

        private ReloadInfo reload = new ReloadInfo();

        private void Update()
        {
        }

        private void FixedUpdate()
        {
            // The timer runs only while a mount is free, so a full launcher holds the cooldown
            // where it is. One munition is added each time the timer runs out, and then it
            // restarts at ReloadTime.
            if(reload.CanReload && launcher.HasFreeMounts)
            {
                reload.Cooldown -= Time.fixedDeltaTime;

                if (reload.Cooldown <= 0 && launcher.HasFreeMounts)
                {
                    AddMunitionToLauncher(munitionName);
                    reload.Cooldown = launcherData.ReloadTime;

                    if (reload.UsesAmmo)
                    {
                        reload.Ammo--;
                    }

                    Debug.Log($"{name}: Reloaded {munitionName} ({reload.Ammo} remaining)");
                }
            }

            if (Target != null)
            {
                aim.IsIdle = false;

                // A vertical launcher points 30 units straight up from the aim origin instead of
                // at the target.
                aim.AimPosition = launcherData.VerticalLaunch ? aim.transform.position + Vector3.up * 30f : Target.Position;
            }
            else
            {
                aim.IsIdle = true;
            }
        }

        public Munition LaunchMunition()
        {
            // Returns null when nothing is loaded. The munition gets the target only if one is
            // set, and it launches along its own forward axis at LaunchSpeed.
            if (HasMunitions)
            {
                Munition launchedMunition = launcher.ReleaseNextWeapon().gameObject.GetComponent<Munition>();

                if (Target != null)
                {
                    launchedMunition.Target = Target;
                }

                launchAudio.Play();

                launchedMunition.Launch(launchedMunition.transform.forward * launcherData.LaunchSpeed);

                return launchedMunition;
            }

            return null;
        }

        public void InitializeTurret(VehicleTurretData turretData, TargetingSystem targeting, GameObject vehicleModel)
        {
            launcherData = turretData.Launcher;

            // The first reload waits a full ReloadTime, and the initial fill below does not draw
            // on ReloadCount.
            reload.Ammo = launcherData.ReloadCount;
            reload.Cooldown = launcherData.ReloadTime;

            launcher = new Launcher(0);
            launcher.InitializeWithModel(vehicleModel);

            munitionName = turretData.Munition;

            for (int i = 0; i < launcher.NumberOfMounts; i++)
            {
                AddMunitionToLauncher(turretData.Munition);
            }

            aim.Initialize(turretData, vehicleModel);
        }

        public void AddMunitionToLauncher(string munitionName)
        {
            Component munitionObject = StoresLoader.SpawnStore(munitionName);
            
            // The spawned store is attached to a mount first and then registered as a weapon, so
            // the launcher can release it.
            IAttachable attachable = munitionObject.GetComponent<IAttachable>();
            launcher.AttachStore(attachable, true);

            Munition munition = munitionObject.GetComponent<Munition>();
            launcher.AddWeapon(munition);
        }

        public void UnloadAllMunitions()
        {
            launcher.Clear();
        }
    }
}
