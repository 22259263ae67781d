using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using Falcon.Constants;
using Debug = UnityEngine.Debug;

namespace Falcon.World
{
	[CreateAssetMenu( fileName = "New Material Library", menuName = "Falcon/Material Library" )]
	public class MaterialLibrary : ScriptableObject, IComparer<RaycastHit>, IComparer<PhysicMaterial>
	{
		public PhysicMaterial water;
		public PhysicMaterial grass;
		public PhysicMaterial road  ;
		public PhysicMaterial sand;
		public SortedSet<MaterialType> SortedMaterials = new SortedSet<MaterialType>();
		public SortedList<float, RaycastHit> HitsSortedByDistance = new SortedList<float, RaycastHit>();

		public const string MaterialPath = "GameMaterials";

		/// <summary>
		/// One static buffer is shared by every library and cleared at the start of each call.
		/// </summary>
		private static List<RaycastHit> closestHits = new List<RaycastHit>( 64 );
		
		private static MaterialLibrary instance = null;

		/// <summary>
		/// Loaded from Resources at MaterialPath on first access. The result stays null if no such
		/// asset exists.
		/// </summary>
		public static MaterialLibrary Library
		{
			get
			{
				if( instance == null )
					instance = Resources.Load<MaterialLibrary>( MaterialPath );

				return instance;
			}
		}

		/// <summary>
		/// Returns default(T) for an empty set. Which element comes first depends on the HashSet's
		/// enumeration order, not on insertion order.
		/// </summary>
		public T GetFirst<T>( HashSet<T> set )
		{
			using( HashSet<T>.Enumerator iter = set.GetEnumerator() )
			{
				if( !iter.MoveNext() )
				{
					return default( T );
				}

				return iter.Current;
			}
		}

		//find the right height with compare
		public RaycastHit GetHighestPriorityHit( RaycastHit[] hits, int validHits )
		{
			//optimize for the normal case
			if( validHits == 1 )
				return hits[0];

			// Zero hits gives a default RaycastHit that has no collider.
			if( validHits == 0 )
				return new RaycastHit();

			closestHits.Clear();

			float closestDistance = float.MaxValue;

			//Go through all hits, find the closest one(s)
			for( int i = 0; i < validHits; i++ )
			{
				// A hit more than 0.01 closer starts a new group, and a hit within 0.01 of the
				// current closest joins it. Distances 10.000, 10.005 and 12 give a group of the
				// first two.
				if( closestDistance - hits[i].distance > 0.01f )
				{
					closestDistance = hits[i].distance;
					closestHits.Clear();
					closestHits.Add( hits[i] );
				}

				else if( Mathf.Abs( closestDistance - hits[i].distance ) <= 0.01f )
				{
					closestHits.Add( hits[i] );
					closestDistance = hits[i].distance < closestDistance ? hits[i].distance : closestDistance;
				}
			}

			SortedMaterials.Clear();
			
			//Among the ones that are roughly similar, grab their highest priority material (we want to prioritize the road over the terrain; just example)
			for( int i = 0; i < closestHits.Count; i++ )
			{
				RaycastHit hit = closestHits[i];

				// Only terrain-layer hits add materials. If none are terrain, SortedMaterials is
				// empty and Min returns the default MaterialType.
				if( hit.collider.gameObject.layer == LayerIDs.Terrain.ID )
				{
					hit = closestHits[i];

					MaterialType material = GetMaterialType( hit.collider.sharedMaterial );
					SortedMaterials.Add( material );
				}
			}

			// The lowest enum value wins, because priority is the MaterialType cast to int.
			MaterialType highestPriorityMaterial = SortedMaterials.Min;

			closestDistance = float.MaxValue;
			// Stays the first closest hit when no closest hit has the chosen material.
			RaycastHit highestPriorityHit = closestHits[0];

			//among them, find the one with the highest priority (BUT ONLY CONSIDER CLOSEST ONES)
			for( int i = 0; i < closestHits.Count; i++ )
			{
				if( GetMaterialType( closestHits[i].collider.sharedMaterial ) == highestPriorityMaterial && closestHits[i].distance < closestDistance )
				{
					closestDistance = closestHits[i].distance;
					highestPriorityHit = closestHits[i];

				}
			}

			return highestPriorityHit;
		}

		public PhysicMaterial GetMaterialByType( MaterialType type )
		{
			switch( type )
			{
				case MaterialType.Grass:
					return grass;

				case MaterialType.Road:
					return road;

				case MaterialType.Water:
					return water;

				case MaterialType.Sand:
					return sand;

				default:
					return grass;
			}
		}

		public bool IsGround( PhysicMaterial material )
		{
			// Road and water do not count as ground here. Road is handled by IsHard instead.
			return material == grass || material == sand;
		}

		//is it safe to land on
		public bool IsHard( PhysicMaterial material )
		{
			return material == road;
		}

		/// <summary>
		/// Sand tends to be firmer
		/// </summary>
		public bool IsPackedGround( PhysicMaterial material )
		{
			return material == sand;
		}

		/// <summary>
		/// CRASH
		/// </summary>
		public bool IsWater( PhysicMaterial material )
		{
			return material == water;
		}

		public int GetMaterialPriority( PhysicMaterial material )
		{
			return (int)GetMaterialType( material );
		}

		public MaterialType GetMaterialType( PhysicMaterial material )
		{
			if( material == grass )
				return MaterialType.Grass;

			if( material == water )
				return MaterialType.Water;

			if( material == road )
				return MaterialType.Road;

			if( material == sand )
				return MaterialType.Sand;

			// Null or unrecognised materials count as grass, matching the default in
			// GetMaterialByType.
			return MaterialType.Grass;
		}

		/// <summary>
		/// Returns negative if A takes priority over B
		/// </summary>
		public int Compare( RaycastHit a, RaycastHit b )
		{
			// Priority is the MaterialType value, so the material with the lower value sorts
			// first.
			return GetMaterialPriority( a.collider.sharedMaterial ) - GetMaterialPriority( b.collider.sharedMaterial );
		}

		/// <summary>
		/// Returns negative if A takes priority over B
		/// </summary>
		public int Compare( PhysicMaterial a, PhysicMaterial b )
		{
			return GetMaterialPriority( a ) - GetMaterialPriority( b );
		}
		
	}
}
