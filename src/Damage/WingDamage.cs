/*
 * Models one breakable wing section: impact damage, breaking off, and wear while scraping along
 * something. HandleCollisionImpact can call DestroyWing, which turns the model and collateral
 * objects into debris and cascades to ChildWing. It then raises both destroy events, applies mass,
 * control and wing-area losses to the owning aircraft, and destroys this object. Sustained contact
 * is flagged by HandleCollisionConstant and turned into damage batches in FixedUpdate. Start finds
 * the owning aircraft and rigidbody that these paths use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Falcon.Utilities;
using Falcon.Constants;
using Falcon.UniversalAircraft;
using Falcon.Targeting;
using Cysharp.Threading.Tasks;

namespace Falcon.Damage
{
	public class WingDamage : MonoBehaviour, IAutoReferenceAssignable
	{
		[Tooltip("Geometry on the model that this component represents.")]
		public GameObject WingModel;
		[Tooltip("Child wings that also get destroyed when this is destroyed.")]
		public WingDamage ChildWing;

		[Tooltip("Mass (kg) that will be lost when this is destroyed.")]
		public float Mass = 500f;

		[Tooltip("Flight model related damage applied to the aircraft when this is destroyed.")]
		public List<UniPhysicsPartDamageProperties> PhysicsDamages = new List<UniPhysicsPartDamageProperties>();

		[Tooltip("Objects that get separated out, physicalized, and then destroyed when this part is destroyed.")]
		public List<GameObject> CollateralObjects = new List<GameObject>();

		[Tooltip("Necessary impulse (kN) to count as destroying this wing.")]
		public float BreakImpulse = 150f;

		private UniAircraft ownShip;

		private Rigidbody rigid;

		[Tooltip("Used for applying damage over time when the wing is dragged across the ground.")]
		[SerializeField]
		Damageable damage;

		[Tooltip("Used only for damage over time collision reporting. The hitbox for this wing.")]
		public Collider Hitbox;

		[Tooltip("If this object can be broken by colliding with something, this is the collider that is listened to for collision events.")]
		public Collider PhysicsCollider;

		public event Action OnWingDestroyedAction;

		private const float ApplyDamageDelay = 0.5f;

		private float damageCounter = 0f;
		private float applyDamageCountdown;

		private bool isColliding;

		public UnityEvent OnWingDestroyed;

		void Start()
		{
			ownShip = GetComponentInParent<UniAircraft>();
			rigid = GetComponentInParent<Rigidbody>();
			// A random offset within one delay period spreads the wings' batches over different
			// physics steps.
			applyDamageCountdown = UnityEngine.Random.Range(0f, ApplyDamageDelay);
		}

		void FixedUpdate()
		{
			if (damage == null) { return; }

			// Below 5 m/s nothing accumulates, and the countdown does not advance.
			if (ownShip.FlightStats.Speed < 5f) { return; }

			if (isColliding && ownShip.FlightStats.Speed >= 5f)
			{
				// Adds a quarter of the distance scraped: at 40 m/s and a 0.02 s step this adds
				// 0.2, so a full 0.5 s batch of 25 steps totals 5.
				damageCounter += Time.fixedDeltaTime * ownShip.FlightStats.Speed * 0.25f;
			}

			applyDamageCountdown -= Time.fixedDeltaTime;
			if (applyDamageCountdown <= 0f)
			{
				if (damageCounter > 0)
				{
					// Rounded up, so any accumulated fraction deals at least 1 damage.
					int damageAmount = Mathf.CeilToInt(damageCounter);
					DamageSource newDamageSource = new DamageSource(damageAmount, int.MaxValue, 0, 0, default(Target), this.Hitbox, this.transform.position, false, "World");
					damage.ApplyDamageFromImpact(newDamageSource);
					UnityEngine.Debug.Log($"{ownShip.name}:{name}: DAMAGE OVER TIME FOR {damageCounter}");
					damageCounter = 0f;
				}

				applyDamageCountdown = ApplyDamageDelay;
			}

			// Cleared every step, so scraping counts only while OnCollisionStay keeps setting it
			// again.
			isColliding = false;
		}

		void OnDestroy()
		{
			OnWingDestroyed.RemoveAllListeners();
			OnWingDestroyedAction = null;
		}

		public void DestroyWingWithDamage()
		{
			damage.InstantlyDestroy();
		}

		public void DestroyWing()
		{
			if (WingModel == null)
			{
				return;
			}

			WingModel.transform.SetParent(null);

			WingModel.layer = Falcon.Constants.LayerIDs.Debris.ID;

			Debris.SeparateAndPhysicalize(WingModel, rigid, Debris.Effect.Fire, 0.1f);
			foreach (var obj in CollateralObjects)
			{
				if (obj == null) { continue; }
				Debris.SeparateAndPhysicalize(obj, rigid, Debris.Effect.Smoke, UnityEngine.Random.Range(0.1f, 0.3f));
			}

			if (ChildWing != null)
			{
				ChildWing.DestroyWing();
			}

			this.transform.SetParent(null);

			// Listeners run before the aircraft's mass and flight-model losses are applied and
			// before this object is destroyed.
			OnWingDestroyed.Invoke();
			if (OnWingDestroyedAction != null)
			{
				OnWingDestroyedAction();
			}

			ownShip.ApplyLostMassDamage(Mass);

			foreach (var physicsDamage in PhysicsDamages)
			{
				ownShip.ApplyControlDamage(physicsDamage.Control, physicsDamage.ControlDamage);
				ownShip.ApplyWingDamage(physicsDamage.Wing, physicsDamage.WingAreaDamage);
			}

			Destroy(this.gameObject);
		}

		// Called from WingCollisionHandler
		public bool HandleCollisionImpact(Collision collision)
		{
			// Returns true only when the wing broke, which tells the handler to forget this
			// collider. While the wing is invincible or its difficulty multiplier is zero or less,
			// impacts are ignored entirely.
			if (damage.IsInvincible || damage.DifficultyMultiplier <= 0f) { return false; }

			bool didBreak = false;

			float impulse = collision.impulse.magnitude;
			// BreakImpulse is scaled by 1000: with the default 150, an impulse above 150000 breaks
			// the wing, and the aircraft is pushed opposite the impulse at ten times its size.
			if (impulse > BreakImpulse * 1000f)
			{
				DestroyWing();
				rigid.AddForceAtPosition(-collision.impulse * 10f, collision.GetContact(0).point);
				didBreak = true;
			}

			// Damage starts at a tenth of the break threshold and is applied on a break as well.
			// For example, an impulse of 20000 gives ceil(20000 × 0.0005) = 10 damage.
			if (impulse > BreakImpulse * 1000f * 0.1f)
			{
				int damageAmount = Mathf.CeilToInt(impulse * 0.5f * 0.001f);
				DamageSource newDamageSource = new DamageSource(damageAmount, int.MaxValue, 0, 0, default(Target), this.Hitbox, collision.contacts[0].point, false, "World");
				damage.ApplyDamageFromImpact(newDamageSource);
			}

			return didBreak;
		}

		//Called from WingCollisionHandler
		public void HandleCollisionConstant()
		{
			isColliding = true;
		}

		public void AutoAssignReferences()
		{
			if (damage == null)
			{
				damage = GetComponent<Damageable>();
				AutoAssign.Log(gameObject, name, "Damage");
			}

			if (Hitbox == null)
			{
				Hitbox = GetComponent<Collider>();
				AutoAssign.Log(gameObject, name, nameof(Hitbox));
			}

			if (PhysicsCollider == null)
			{
				// Takes the first collider here or in a child that is on the Physics layer. If
				// there is none, PhysicsCollider stays null and WingCollisionHandler skips this
				// wing.
				var colliders = GetComponentsInChildren<Collider>();
				foreach (var collider in colliders)
				{
					if (collider.gameObject.layer == LayerIDs.Physics.ID)
					{
						PhysicsCollider = collider;
						AutoAssign.Log(gameObject, collider.name, nameof(PhysicsCollider));
						break;
					}
				}
			}

			AutoAssign.SetDirty(this);
		}
	}
}
