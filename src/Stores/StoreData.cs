/*
 * Describes every store as JSON-backed data and loads it. StoresLoader reads each *.json file
 * under Directories.StoresPath with Newtonsoft.Json into a StoreData keyed by
 * StoreProperties.Name. Optional sections stay null when a file omits them, and the Has*
 * properties test for them. SpawnStore loads on demand, instantiates the shared munition prefab
 * and initializes it by name. The lookup helpers fall back to the name, or to Cosmetic, for
 * unknown stores.
 */
using Falcon.Constants;
using Falcon.Damage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Falcon.Stores
{
    [System.Serializable]
    public class StoreProperties
    {
        public StoreType StoreType;
        /// <summary>
        /// Field initializers act as defaults: properties missing from a JSON file keep these
        /// values.
        /// </summary>
        public string Name = "DEFAULT STORE";
        public string DisplayName = "DEFAULT STORE";
        public string Description = "DEFAULT DESCRIPTION";
        public string ModelPath = "Weapons/Bombs/Mk80Series/Mk82";
        public string AttachName = "Attach";
        public string HardpointAttachName = "AttachHardpoint";
        public string FireSound = "";

        public int[] DotColors = new int[] { 255, 255, 255 };

        /// <summary>
        /// Needs at least three entries in the 0 to 255 range; {255, 128, 0} becomes (1, about
        /// 0.502, 0, 1). JsonIgnore keeps this derived value out of serialization.
        /// </summary>
        [JsonIgnore] public Color Color => new Color(DotColors[0] / 255.0f, DotColors[1] / 255.0f, DotColors[2] / 255.0f, 1.0f);

        public float Mass = 227.0f;
        public float Length = 2.25f;
        public float Diameter = 0.275f;
        public float Drag = 0.05f;
    }

    // motor stage types
    public class MotorStageProperties
    {
        public float Delay = 0.0f;
        public float Duration = 5.0f;
        public float Thrust = 50.0f;

        public string FXParent = "";
        public string FXName = "Effects/MissileMotors/Standard";
        public string Discard = "";

        public string LoopSound = "event:/Weapons/MissileLoop";
        public string DiscardSound = "event:/Weapons/MissileStage";
    }

    [System.Serializable]
    public class FuelProperties
    {
        public float FuelWeight = 900.0f;
    }

    [System.Serializable]
    public class GuidanceProperties
    {
        public GuidanceType GuideType;
        public Navigation Navigation = Navigation.Proportional;

        public float MaxRange = 12000;
        public float EffectiveRange = 8000;
        public float MaxG = 10;

        public float SeekerDelay = 0.5f; // IN SECONDS
        public float SeekerFOV = 90;
        public float MaxTurnRate = 30;
        public float Responsiveness = 1.0f;

        public float SpeedOptimal = 150; // units per second
        public float SpeedMinimum = 75; // units per second

        public float Prediction = 1.0f;

        public float CountermeasureResistance = 1.0f;
        public int Proportionality = 3;
    }

    [System.Serializable]
    public class WarheadProperties
    {
        public bool IsClusterMunition = false;
    
        public int ImpactPenetration = 0;
        public int SplashPenetration = 0;

        public int ImpactDamage = 100;
        public int SplashDamage = 100;

        public FuzeType Fuze;
        public float ArmTime = 1.0f;
        public float BlastRadius = 50;
        public float Force = 2500.0f;
        public float BurstHeight = 900.0f;
        public float ProximityDistance = 30.0f;
        public float SelfDestruct = 30.0f;

        public int BombletCount = 35;
        public float BombletSpread = 8.0f;


    }

    [System.Serializable]
    public class WeaponEffectProperties
    {
        public string Air = "Effects/Explosion/ExplosionGroundMedium";
        public string Ground = "Effects/Explosion/ExplosionGroundMedium";
        public string Water = "Effects/Explosion/ExplosionGroundMedium";
    }

    [System.Serializable]
    public class FinDeployProperties
    {
        public bool HasAnimation = false;
        public float Delay = 0.5f;
        public string Deployed = "";
        public string Retracted = "";
    }

    // data structure that holds all the potential store types and their shared and individual properties
    public class StoreData
    {
        /// <summary>
        /// A file without a Store section fails to deserialize, which makes LoadAllStores throw.
        /// </summary>
        [JsonProperty(Required = Required.Always)] public StoreProperties Store = new StoreProperties();
        public WarheadProperties Warhead = null;
        public List<MotorStageProperties> MotorStages = new List<MotorStageProperties>();
        public WeaponEffectProperties Effects = null;
        public FinDeployProperties FinDeploy = null;
        public FuelProperties Fuel = null;
        public GuidanceProperties Guidance = null;

        /// <summary>
        /// Only StoreType.Munition counts; cosmetic and other types do not.
        /// </summary>
        public bool IsWeapon => Store.StoreType == StoreType.Munition;

        public bool HasWarhead => Warhead != null;
        public bool HasEffects => Effects != null;
        public bool HasFinDeploy => FinDeploy != null;
        public bool HasFuel => Fuel != null;
        public bool HasGuidance => Guidance != null;

        public GuidanceType GuidanceType => HasGuidance ? Guidance.GuideType : GuidanceType.None;
    }

    public static class StoresLoader
    {
        public static Dictionary<string, StoreData> Stores { get; private set; }
        public static bool IsDataLoaded { get; private set; } = false;

        /// <summary>
        /// Loading happens eagerly on the first static access. A failed load is logged and leaves
        /// IsDataLoaded false, so LoadAllStoresSafe tries again.
        /// </summary>
        static StoresLoader()
        {
            // Created before loading so Stores is never null, even when the load throws.
            Stores = new Dictionary<string, StoreData>();
            try
            {
                LoadAllStores();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        #region Instantiation
        /// <summary>
        /// Munition and Cosmetic stores both use the same prefab; any other type returns null
        /// silently, while an unknown name is logged and also returns null.
        /// </summary>
        public static Store SpawnStore(string storeName)
        {
            LoadAllStoresSafe();

            if (Stores.TryGetValue(storeName, out StoreData data))
            {
                switch (data.Store.StoreType)
                {
                    case StoreType.Munition:
                    case StoreType.Cosmetic:
                        return SpawnStoreFromPrefab(storeName, "Stores/_Munition");
                }
            }
            else
                Debug.LogError("Could not find data for " + storeName + "!");

            return null;
        }

        private static Store SpawnStoreFromPrefab(string storeName, string prefabPath)
        {
            Store store = UnityEngine.Object.Instantiate(Resources.Load<Store>(prefabPath));
            store.InitializeStore(storeName);
            return store;
        }
        #endregion

        /// <summary>
        /// Returns false for names that are not loaded.
        /// </summary>
        public static bool IsWeapon(string storeName)
        {
            bool isWeapon = false;
            if (Stores.TryGetValue(storeName, out StoreData data))
                isWeapon = data.Store.StoreType == StoreType.Munition;

            return isWeapon;
        }

        /// <summary>
        /// Falls back to the key itself so callers always have something to display.
        /// </summary>
        public static string GetStoreDisplayName(string storeName)
        {
            if (!Stores.ContainsKey(storeName))
                return storeName;
            
            return Stores[storeName].Store.DisplayName;
        }

        public static StoreType GetStoreType(string storeName)
        {
            if (!Stores.ContainsKey(storeName))
                return StoreType.Cosmetic;

            return Stores[storeName].Store.StoreType;
        }

        public static string GetStoreTypeName(string storeName)
        {
            if (!Stores.ContainsKey(storeName))
                return StoreType.Cosmetic.ToString();

            return Stores[storeName].Store.StoreType.ToString();
        }


        /// <summary>
        /// Loads only when no earlier load completed, so repeated calls cost nothing once data is
        /// in place.
        /// </summary>
        public static void LoadAllStoresSafe()
        {
            if (!IsDataLoaded)
                LoadAllStores();
        }

        /// <summary>
        /// Clears first so a reload does not duplicate entries. Malformed JSON or a duplicate Name
        /// makes it throw partway through, leaving a partial dictionary and IsDataLoaded false.
        /// </summary>
        public static void LoadAllStores()
        {
            Stores.Clear();

            var jsonFiles = Directory.GetFiles(Directories.StoresPath, "*.json", SearchOption.AllDirectories);
            foreach (var filePath in jsonFiles)
            {
                if (File.Exists(filePath))
                {
                    string jsonContent = File.ReadAllText(filePath);
                    StoreData data = JObject.Parse(jsonContent).ToObject<StoreData>();

                    // An empty DisplayName falls back to the internal Name.
                    if (data.Store.DisplayName.Length == 0)
                        data.Store.DisplayName = data.Store.Name;

                    // Keyed by the Name inside the file, not by the file name; Dictionary.Add
                    // throws on a repeated name.
                    Stores.Add(data.Store.Name, data);
                }
            }

            IsDataLoaded = true;
        }
    }
}
