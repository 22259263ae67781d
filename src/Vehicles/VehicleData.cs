/*
 * Plain data classes that describe a vehicle type and its turrets. VehicleLoader fills them with
 * JsonConvert and stores each VehicleData under its Name. Every field has an initializer, so a key
 * missing from a JSON file keeps that default. VehicleGunTurret copies the Firing and Error values
 * from VehicleTurretData and looks up Weapon in GunLoader. VehicleMissileTurret reads Launcher and
 * spawns Munition through StoresLoader.
 */
using Falcon.Targeting;
using Falcon.UI;
using Falcon.Utilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

namespace Falcon.Vehicles
{
    public class VehicleData
    {
        /// <summary>
        /// Name becomes the dictionary key in VehicleLoader, so two files with the same Name make
        /// the load throw on the second one.
        /// </summary>
        public string Name = "!!!!!";
        public string ModelPath = "";
        public string VisualSubmesh = "";
        public int HP = 100;
        public int Armor;
        public float ViewRadius = 8f;

        public TargetType TargetType = TargetType.Armor;
        public SignatureData Signature = new SignatureData();

        public string EngineSound = "event:/Vehicles/TankEngine";

        public bool IsStatic;

        public VehicleSizeData Size = new VehicleSizeData();
        public VehicleMovementData Movement = new VehicleMovementData();
        public VehicleScalingData Scaling = new VehicleScalingData();
        public VehicleEffectData Effects = new VehicleEffectData();
        public VehicleWreckData Wreck = new VehicleWreckData();
        public VehicleTargetingData Targeting = new VehicleTargetingData();

        public System.Collections.Generic.List<VehicleSpinnerData> Spinners = new System.Collections.Generic.List<VehicleSpinnerData>();
        public System.Collections.Generic.List<VehicleTurretData> Turrets = new System.Collections.Generic.List<VehicleTurretData>();
    }

    public class VehicleSizeData
    {
        public float Height = 3f;
        public float Width = 4f;
        public float Length = 7.5f;

        /// <summary>
        /// Returns the largest of the three dimensions, which is 7.5 with the defaults.
        /// </summary>
        public float GetMax()
        {
            return Mathf.Max(Height, Width, Length);
        }
    }

    public class VehicleSpinnerData
    {
        public string PartName = "";
        /// <summary>
        /// Speed must hold at least three entries, which SpinSpeedVector reads as x, y and z; a
        /// shorter array makes that property throw IndexOutOfRangeException.
        /// </summary>
        public float[] Speed = new float[3];

        public Vector3 SpinSpeedVector => new Vector3(Speed[0], Speed[1], Speed[2]);
    }

    public class VehicleTargetingData
    {
        public bool Enabled = false;
        public bool CanTargetAircraft = false;
        public bool CanTargetShips = false;
        public bool CanTargetStructures = false;
        public TargetType PriorityType = TargetType.Armor;
        public float ResponseTime = 1f;
        public float PassiveResponseTime = 3f;
        public float MaxRange = 2000f;
        public bool CanTargetVehicles = true;
    }

    public class VehicleEffectData
    {
        public string Destroyed = "Explosions/ExplosionGroundMedium";
        public string Trail = "";
        public float TrailOffset = 3f;

        /// <summary>
        /// Both checks treat an empty path as no effect, so the defaults give a destroy effect and
        /// no trail.
        /// </summary>
        public bool HasTrail => Trail.Length > 0;
        public bool HasDestroyEffect => Destroyed.Length > 0;
    }

    public class VehicleWreckData
    {
        public float TimeToLive = 600f;
        public float CraterSize = 10f;
        public System.Collections.Generic.List<string> Effects = new System.Collections.Generic.List<string>();
    }

    public class VehicleMovementData
    {
        public float MaxSpeed = 15f;
        public float Acceleration = 0.5f;
        public float TurnRate = 30f;
        public float TurnAccel = 5f;
    }

    public class VehicleScalingData
    {
        public float Offset = 0.0f;
        public bool Enabled = true;
        public float Power = 1.0f;
    }

    public class VehicleTurretData
    {
        public VehicleTurretType Type = VehicleTurretType.Gun;

        /// <summary>
        /// Weapon is the key VehicleGunTurret uses in GunLoader.GunData, and it also becomes the
        /// turret GameObject's name. Munition is the store name VehicleMissileTurret spawns for
        /// each mount.
        /// </summary>
        public string Weapon = "";
        public string Munition = "";

        public VehicleTurretModelData Model = new VehicleTurretModelData();
        public VehicleTurretMotionData Motion = new VehicleTurretMotionData();

        public VehicleTurretFiringData Firing = new VehicleTurretFiringData();
        public VehicleTurretLauncherData Launcher = new VehicleTurretLauncherData();
        public VehicleErrorData Error = new VehicleErrorData();
        public VehicleTurretRecoilData Recoil = new VehicleTurretRecoilData();
    }

    public class VehicleTurretModelData
    {
        public string TurretParent = "";
        public string TurretBase = "";
        public string Barrels = "";
    }

    public class VehicleTurretMotionData
    {
        public bool IsTraverseLimited;
        public float ElevationSpeed = 30f;
        public float Elevation = 30f;
        public float Depression = 5f;
        public float TraverseSpeed = 30f;
        public float LeftLimit = 120f;
        public float RightLimit = 120f;
    }

    public class VehicleTurretFiringData
    {
        public bool IsBurstFiring;
        /// <summary>
        /// VehicleGunTurret caps this at the gun's own range and sets its targeting range 10% above
        /// the result.
        /// </summary>
        public float MaxRange = 1000f;
        public float AimTimeMin = 1f;
        public float AimTimeMax = 3f;
        public float BurstLength = 1.5f;
        public float BurstDelay = 3f;
    }

    /// <summary>
    /// VehicleGunTurret applies this error only against fighters, attackers and bombers. Beyond
    /// EffectiveRange the offset grows by MinError for each further EffectiveRange of distance, up
    /// to MaxError. Leading is the percentage of target velocity used for lead.
    /// </summary>
    public class VehicleErrorData
    {
        public float Leading = 100f;
        public float MinError = 15f;
        public float MaxError = 200f;
        /// <summary>
        /// Time is divided by this before the noise is sampled, so a larger value makes the aim
        /// offset drift more slowly.
        /// </summary>
        public float OffsetSpeed = 2f;
        public float EffectiveRange = 300f;
    }

    public class VehicleTurretRecoilData
    {
        public bool HasRecoil = true;
        public float Distance = 0.25f;
        public float Force = 0f;
        public float Recovery = 1f;
    }

    public class VehicleTurretLauncherData
    {
        /// <summary>
        /// This is the speed given along the munition's forward axis at launch. VerticalLaunch
        /// makes the turret aim 30 units straight up instead of at the target.
        /// </summary>
        public float LaunchSpeed = 0f;
        public bool VerticalLaunch = false;
        public bool HideMunition = false;

        // Time in between launch of munitions for more than 1 munition
        public float FireDelay = 1f;

        // Time for a munition to respawn
        public float ReloadTime = 30f;

        // Restock amount for entire apparatus (if -1, there is unlimited stock)
        public int ReloadCount = -1;
    }
}
