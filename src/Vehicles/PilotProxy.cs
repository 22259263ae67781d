/*
 * Drives an ejected pilot figure through a timed sequence of rocket, free fall and parachute.
 * Eject detaches the object, makes its rigidbody dynamic and steps EjectState from Powered to
 * FreeFalling to OpenChute after fixed-time delays. SetState swaps which meshes and shadows are
 * shown. FixedUpdate applies the physics for the current EjectState. When the Damageable is
 * destroyed the chute collapses back to free fall, and any collision removes the whole object.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Falcon.Damage;
using Falcon.Effects;
using Falcon.Effects.Visibility;
using Falcon.Utilities;
using Falcon.World;

namespace Falcon.Vehicles
{
	public class PilotProxy : MonoBehaviour
	{
		/// <summary>
		/// Selects which set of meshes SetState shows; EjectionState separately drives the physics.
		/// </summary>
		public enum SeatedState
		{
			Cockpit = 0,
			Ejecting = 1,
			ParachuteFolded = 2,
			Parachute = 3
		}

		public enum EjectionState
		{
			Waiting = 0,
			Powered = 1,
			FreeFalling = 2,
			OpenChute = 3
		}

		[Header("Meshes")]
		[SerializeField]
		private GameObject Parachute;
		[SerializeField]
		private GameObject ParachuteFolded;
		[SerializeField]
		private GameObject Cockpit;
		[SerializeField]
		private GameObject Floating;
		[SerializeField]
		private GameObject Seated;
		[SerializeField]
		private GameObject Strings;
		
		[Space]
		[SerializeField]
		private GameObject PilotShadowMesh;
		[SerializeField]
		private GameObject ParachuteShadowMesh;

		[Header("Ejection")]
		[SerializeField]
		private Damageable Damage;
		[SerializeField]

		private new Collider Collider;
		[SerializeField]
		private Collider ChuteCollider;
		[SerializeField]
		private MissileMotorFX RocketMotor;
		[SerializeField]
		private SmartScaling SmartScaling;
		[SerializeField]
		private GameObject Shadow;
		private Rigidbody rigid;

		public EjectionState EjectState
		{
			get;
			private set;
		}

		private void Awake()
		{
			this.rigid = base.GetComponent<Rigidbody>();
		}

		private void OnEnable()
		{
			// Paired with the unsubscribe in OnDisable, so a disabled proxy ignores destruction of
			// the Damageable.
			Damage.OnDestroyedAction += DestroyParachute;
		}

		private void OnDisable()
		{
			Damage.OnDestroyedAction -= DestroyParachute;
		}

		private void DestroyParachute(DestroyedEvent destroyedEvent)
		{
			ChuteCollider.enabled = false;
			SetState(PilotProxy.SeatedState.ParachuteFolded);
			// Low drag lets the pilot fall almost freely, and FixedUpdate leaves drag alone while
			// FreeFalling.
			this.rigid.drag = 0.1f;
			this.EjectState = PilotProxy.EjectionState.FreeFalling;
		}

		private void FixedUpdate()
		{
			if (this.EjectState == PilotProxy.EjectionState.Powered)
			{
				// Thrust of twelve times gravity as an acceleration along local up, about 117.7
				// m/s² when gravity is 9.81, independent of the 100 kg mass.
				float b = 12f * Mathf.Abs(Physics.gravity.y);
				this.rigid.AddRelativeForce(Vector3.up * b, ForceMode.Acceleration);
				Vector3 projected = Vector3.ProjectOnPlane(base.transform.forward, Vector3.up);
				// Keeps the heading but eases pitch and roll back to level.
				this.rigid.rotation = SmoothDamp.Rotate(this.rigid.rotation, Quaternion.LookRotation(projected, Vector3.up), 0.2f, Time.fixedDeltaTime);
			}
			if (this.EjectState == PilotProxy.EjectionState.FreeFalling)
			{
				// Turns local up toward the reverse of the velocity.
				base.transform.up = SmoothDamp.Move(base.transform.up, -this.rigid.velocity, 0.01f, Time.fixedDeltaTime);
			}
			if (this.EjectState == PilotProxy.EjectionState.OpenChute)
			{
				// Drag moves toward 1.6 at 0.5 per second, so from the 1.0 set by Eject the ramp
				// takes 1.2 s.
				this.rigid.drag = Mathf.MoveTowards(this.rigid.drag, 1.6f, 0.5f * Time.fixedDeltaTime);
				base.transform.up = SmoothDamp.Move(base.transform.up, -this.rigid.velocity, 0.12f, Time.fixedDeltaTime);
				// Copies the eased transform rotation into the rigidbody so that the physics keeps
				// this orientation.
				this.rigid.rotation = base.transform.rotation;
				if (Falcon.World.Environment.Instance != null)
				{
					// Drifts with the wind by moving the body directly rather than by applying
					// force.
					this.rigid.position += Falcon.World.Environment.Instance.WindVelocityMS * Time.fixedDeltaTime;
				}
			}
		}

		public void SetState(SeatedState state)
		{
			switch (state)
			{
				case SeatedState.Cockpit:
					this.Cockpit.SetActive(true);
					this.Seated.SetActive(false);
					this.Floating.SetActive(false);
					this.Parachute.SetActive(false);
					this.ParachuteFolded.SetActive(false);
					this.Strings.SetActive(false);
					// The shadow object is hidden here, and the individual shadow meshes are left
					// as they were.
					this.Shadow.SetActive(false);
					return;
				case SeatedState.Ejecting:
					this.Cockpit.SetActive(false);
					this.Seated.SetActive(true);
					this.Floating.SetActive(false);
					this.Parachute.SetActive(false);
					this.ParachuteFolded.SetActive(false);
					this.Strings.SetActive(false);
					this.Shadow.SetActive(true);
					this.PilotShadowMesh.SetActive(true);
					this.ParachuteShadowMesh.SetActive(false);
					return;
				case SeatedState.ParachuteFolded:
					this.Cockpit.SetActive(false);
					this.Seated.SetActive(false);
					this.Floating.SetActive(true);
					this.Parachute.SetActive(false);
					this.ParachuteFolded.SetActive(true);
					this.Strings.SetActive(false);
					this.Shadow.SetActive(true);
					this.PilotShadowMesh.SetActive(true);
					this.ParachuteShadowMesh.SetActive(false);
					return;
				case SeatedState.Parachute:
					this.Cockpit.SetActive(false);
					this.Seated.SetActive(false);
					this.Floating.SetActive(true);
					this.Parachute.SetActive(true);
					this.ParachuteFolded.SetActive(false);
					this.Strings.SetActive(true);
					this.Shadow.SetActive(true);
					this.PilotShadowMesh.SetActive(false);
					this.ParachuteShadowMesh.SetActive(true);
					return;
				default:
					return;
			}
		}

		public async UniTaskVoid Eject(Vector3 startVelocity)
		{
			// Detaching and resetting the scale free the figure from the aircraft's transform
			// before physics takes over.
			transform.SetParent(null);
			transform.localScale = Vector3.one;
			this.Collider.enabled = true;
			this.SmartScaling.enabled = true;
			this.rigid.isKinematic = false;
			this.rigid.mass = 100f;
			this.rigid.useGravity = true;
			this.rigid.angularDrag = 0f;
			this.rigid.drag = 1f;
			this.rigid.velocity = startVelocity;
			this.SetState(PilotProxy.SeatedState.Ejecting);
			this.RocketMotor.Fire();
			this.EjectState = PilotProxy.EjectionState.Powered;
			// Each delay counts fixed-update time and is cancelled if this object is destroyed, so
			// later steps never run on a destroyed proxy.
			await UniTask.Delay(TimeSpan.FromSeconds(1), false, PlayerLoopTiming.FixedUpdate, this.GetCancellationTokenOnDestroy());
			this.RocketMotor.Stop();
			this.EjectState = PilotProxy.EjectionState.FreeFalling;
			await UniTask.Delay(TimeSpan.FromSeconds(2), false, PlayerLoopTiming.FixedUpdate, this.GetCancellationTokenOnDestroy());
			this.EjectState = PilotProxy.EjectionState.OpenChute;
			// Chute physics begin while the folded mesh is shown; the full canopy and its collider
			// appear 1.5 s later.
			this.SetState(PilotProxy.SeatedState.ParachuteFolded);
			await UniTask.Delay(TimeSpan.FromSeconds(1.5), false, PlayerLoopTiming.FixedUpdate, this.GetCancellationTokenOnDestroy());
			this.SetState(PilotProxy.SeatedState.Parachute);
			this.ChuteCollider.enabled = true;
		}

		private void OnCollisionEnter(Collision collision)
		{
			// Any contact, ground included, ends the sequence by destroying the pilot object.
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}
}
