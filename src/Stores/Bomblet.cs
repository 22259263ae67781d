/*
 * Simulates a released submunition with its own point-mass ballistics instead of a Unity
 * rigidbody. Launch detaches it and arms FixedUpdate, which adds gravity and altitude-scaled drag,
 * then raycasts ahead. On a valid hit it spawns impact effects, may leave a crater, triggers a
 * blast from the warhead data and destroys itself. Position is kept in world space and converted
 * with ToUnitySpace for the transform and the raycast.
 */
using Falcon.Constants;
using Falcon.Damage;
using Falcon.Targeting;
using Falcon.World;
using UnityEngine;

namespace Falcon.Stores
{
   public class Bomblet : MonoBehaviour
   {
      [SerializeField] private MaterialLibrary materialLibrary;
      [SerializeField] private GameObject model;
      [SerializeField] private ParticleSystem visibleDot;

      [Header("Runtime")]
      public Vector3 Position = Vector3.zero;
      public Vector3 Velocity = Vector3.zero;
      public Target OwnShip;
      
      private StoreData storeData;
      private PhysicMaterial impactMaterial;
      private int impactLayer = -1;
      private Vector3 rotationVelocity = Vector3.zero;
      /// <summary>
      /// All instances share this buffer, and each FixedUpdate reads it only within its own call.
      /// </summary>
      private static RaycastHit[] raycastHits = new RaycastHit[8];
      
      public bool IsLaunched { get; private set; }

      private void Awake()
      {
         // Random tumble of up to 15 degrees per second, applied while flying. The model stays
         // hidden until Launch.
         rotationVelocity = Random.insideUnitSphere * 15f;
         model.SetActive(false);
      }

      private void FixedUpdate()
      {
         if (!IsLaunched) return;
         
         // Gravity is multiplied by mass here and divided by mass below, so the net effect is
         // plain gravitational acceleration. Mass only matters for drag.
         Vector3 gravity = Vector3.up * storeData.Store.Mass * Physics.gravity.y;
         // At zero velocity, normalized is zero, so there is no drag. Example: a Drag of 0.01 at
         // 100 m/s gives 0.5·10000·0.01 = 50 N at full density, which slows a 5 kg store by 10
         // m/s².
         Vector3 drag = (-Velocity.normalized * (Velocity.sqrMagnitude * 0.5f) * storeData.Store.Drag);
         drag *= Atmosphere.DensityAtAltitudeMetersNormalized(Position.y);
         Vector3 force = gravity + drag;
         Vector3 acceleration = new Vector3(force.x/storeData.Store.Mass, force.y/storeData.Store.Mass, force.z/storeData.Store.Mass);
         Velocity += acceleration * Time.fixedDeltaTime;
         
         Position += Velocity * Time.fixedDeltaTime;

         // Check hit
         int hitMask = LayerIDs.Aircraft.Mask | LayerIDs.Hitbox.Mask | LayerIDs.Terrain.Mask | LayerIDs.Building.Mask;
         // The ray starts at the just-advanced position and spans one step's travel at the current
         // speed.
         Vector3 unityPos = Position.ToUnitySpace();
         Vector3 dir = Velocity.normalized;
         float distance = Velocity.magnitude * Time.fixedDeltaTime;
         int hitCount = Physics.RaycastNonAlloc(unityPos, dir, raycastHits, distance, hitMask);

         // Hits on the launching aircraft's own rigidbody are skipped. The collider's material and
         // layer are kept for Explode.
         if (hitCount > 0 && IsValidHit(raycastHits[0]))
         {
            impactMaterial = raycastHits[0].collider.sharedMaterial;
            impactLayer = raycastHits[0].collider.gameObject.layer;
            Explode(raycastHits[0].point);
         }
         else
         {
            transform.position = Position.ToUnitySpace();
            transform.Rotate(rotationVelocity * Time.fixedDeltaTime);
         }
      }

      public void Launch(StoreData data, Target ownShip, Vector3 worldPosition, Vector3 velocity)
      {
         transform.SetParent(null);
         model.SetActive(true);
         storeData = data;
         OwnShip = ownShip;
         Position = worldPosition;
         transform.position = worldPosition.ToUnitySpace();
         Velocity = velocity;
         visibleDot.Play();
         // Set last, so FixedUpdate never integrates before storeData is assigned.
         IsLaunched = true;
      }

      private void Explode(Vector3 impactPoint)
      {
         if (materialLibrary.IsWater(impactMaterial))
         {
            Instantiate(Resources.Load(storeData.Effects.Water), impactPoint, Quaternion.identity);
         }
         else
         {
            Instantiate(Resources.Load(storeData.Effects.Ground), transform.position, Quaternion.identity);
            // Craters are made only on the terrain layer.
            if (impactLayer == LayerIDs.Terrain.ID)
            {
               SingletonMonobehaviour<WorldCraters>.Instance.SpawnCrater(impactPoint, CraterSize.Small);
            }
         }
         
         Explosion explosion = new Explosion(impactPoint, storeData.Warhead.Force, storeData.Warhead.BlastRadius);
         DamageSource damageSource = new DamageSource(storeData.Warhead.SplashDamage, storeData.Warhead.SplashPenetration, 30, 2, OwnShip, null, impactPoint, true, storeData.Store.DisplayName);
         Explosion.Trigger(explosion, damageSource);
         
         Destroy(gameObject);
      }
      
      private bool IsValidHit(RaycastHit hit) 
      {
         return hit.rigidbody == null || hit.rigidbody != OwnShip.Rigidbody;
      }
   }
}
