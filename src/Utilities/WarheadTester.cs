/*
 * Each frame casts a ray along the active flight camera's view and keeps the hit point. Pressing
 * Space spawns the optional effect there and triggers an Explosion, with damage built from the
 * current WarheadProperties. A per-camera render handler draws a translucent sphere and two rings
 * at that point, sized by the blast radius. LoadWarheadFromStore replaces the warhead and effect
 * prefab with those of a named store entry.
 */
using Falcon.Damage;
using Falcon.Game2;
using Falcon.Stores;
using UnityEngine;
using UnityEngine.Rendering;
using Shapes;

namespace Falcon.Utilities
{
	/// <summary>
	/// Simple script to test explosions.
	/// </summary>
	public class WarheadTester : MonoBehaviour
	{
		[Header("Explosion")]
		public bool ShowExplosionFX;
		public ParticleSystem ExplosionPrefab;

		[Header("References")]
		public WarheadProperties Warhead = new WarheadProperties();

		private bool isPointValid;
		private Vector3 explosionPoint = Vector3.zero;

		private void OnEnable()
		{
			RenderPipelineManager.beginCameraRendering += DrawExplosionPreview;
		}

		private void OnDisable()
		{
			RenderPipelineManager.beginCameraRendering -= DrawExplosionPreview;
		}

		private void Update()
		{
			Transform viewpoint = FlightGame.Instance.Cameras.ActiveCamera.transform;

			// On a miss, explosionPoint keeps its last hit, starting at the origin. The preview
			// stops drawing, but Space still detonates at that stored point.
			isPointValid = Physics.Raycast(viewpoint.position, viewpoint.forward, out RaycastHit hit);
			if (isPointValid)
			{
				explosionPoint = hit.point;
			}

			if (Input.GetKeyDown(KeyCode.Space))
			{
				if (ShowExplosionFX && ExplosionPrefab != null)
				{
					Instantiate(ExplosionPrefab, explosionPoint, Quaternion.identity);
				}

				Explosion blastWave = new Explosion(explosionPoint, Warhead.Force, Warhead.BlastRadius);
				DamageSource damageSource = new DamageSource(
						Warhead.SplashDamage,
						Warhead.SplashPenetration,
						1,
						1,
						null,
						null,
						blastWave.Position,
						false,
						$"Debug Warhead"
					);

				// Trigger explosion damage, kaboom.
				Explosion.Trigger(blastWave, damageSource);
			}
		}

		public void LoadWarheadFromStore(string storeName)
		{
			// Every store is reloaded before the lookup. An unknown name leaves the warhead and
			// prefab unchanged.
			StoresLoader.LoadAllStores();

			if (StoresLoader.Stores.ContainsKey(storeName))
			{
				StoreData data = StoresLoader.Stores[storeName];
				if (data.HasWarhead)
				{
					Warhead = StoresLoader.Stores[storeName].Warhead;
				}

				if (data.HasEffects)
				{
					// Resources.Load returns null for a path that doesn't resolve, and the Space
					// handler then skips the effect.
					ExplosionPrefab = Resources.Load<ParticleSystem>(data.Effects.Ground);
				}
			}
		}

		private void DrawExplosionPreview(ScriptableRenderContext arg1, Camera arg2)
		{
			// Draws for every rendering camera, but only while the latest raycast hit something.
			if (!isPointValid)
				return;

			Draw.ResetAllDrawStates();
			Draw.ZTest = UnityEngine.Rendering.CompareFunction.Disabled;
			Draw.BlendMode = ShapesBlendMode.Transparent;

			Draw.Sphere(explosionPoint, 0.5f, new Color(1, 0, 0, 0.5f));

			Draw.LineGeometry = LineGeometry.Billboard;
			Draw.ThicknessSpace = ThicknessSpace.Pixels;
			Draw.Ring(explosionPoint, Vector3.up, Warhead.BlastRadius, 3, new Color(1, 0, 0, 0.5f));

			Draw.ThicknessSpace = ThicknessSpace.Pixels;
			using (Draw.DashedScope())
			{
				// The dashed inner ring marks a quarter of BlastRadius; for example, 20 becomes 5.
				Draw.Ring(explosionPoint, Vector3.up, Warhead.BlastRadius * 0.25f, 3, new Color(1, 0, 0, 0.5f));
			}
		}
	}
}
