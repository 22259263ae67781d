/*
 * Routes physics collisions on this aircraft to the WingDamage components below it. Initialize
 * maps each wing's PhysicsCollider to its wing. Each contact on its own collider then goes to
 * HandleCollision for impact damage, and continuing contact flags the wing for drag damage. A wing
 * whose impact reports a break is removed from the map, so later contacts on that collider are
 * ignored.
 */
using System.Collections.Generic;
using U = UnityEngine;
using Falcon.Constants;

namespace Falcon.Damage
{
	public class WingCollisionHandler : U.MonoBehaviour
	{
		public bool InitializeOnStart = true;
		List<U.ContactPoint> contacts = new List<U.ContactPoint>(16);

		Dictionary<U.Collider, WingDamage> colliderToWing;

		private void Awake()
		{
			if (InitializeOnStart)
			{
				Initialize();
			}
		}

		private void OnCollisionEnter(U.Collision collision)
		{
			int count = collision.GetContacts(contacts);

			for (int i = 0; i < count; i++)
			{
				HandleCollision(contacts[i].thisCollider, collision);
			}
		}

		private void OnCollisionStay(U.Collision collision)
		{
			int count = collision.GetContacts(contacts);

			for (int i = 0; i < count; i++)
			{
				if (colliderToWing.ContainsKey(contacts[i].thisCollider))
				{
					colliderToWing[contacts[i].thisCollider].HandleCollisionConstant();
				}
			}
		}

		public void Initialize()
		{
			var wings = GetComponentsInChildren<WingDamage>();
			// Wings without a PhysicsCollider are skipped, and two wings sharing one collider
			// would make Add throw.
			colliderToWing = new Dictionary<U.Collider, WingDamage>(wings.Length);
			foreach (var wing in wings)
			{
				if (wing.PhysicsCollider != null)
				{
					colliderToWing.Add(wing.PhysicsCollider, wing);
				}
			}
		}

		private void HandleCollision(U.Collider collider, U.Collision collision)
		{
			if (!colliderToWing.ContainsKey(collider))
			{
				return;
			}

			var shouldRemove = colliderToWing[collider].HandleCollisionImpact(collision);

			if (shouldRemove)
			{
				colliderToWing.Remove(collider);
			}
		}
	}
}
