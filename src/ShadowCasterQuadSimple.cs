/*
 * Places a shadow quad from a prefab under this object in Awake, positioned and sized in the local
 * XZ plane, and draws the same rectangle as a gizmo when selected.
 */
using UnityEngine;

namespace Falcon
{
   public class ShadowCasterQuadSimple : MonoBehaviour
   {
      public GameObject ShadowPrefab;

      public Vector2 Size = new Vector2( 2.5f, 6f );
      public Vector2 Offset = Vector2.zero;

      private void Awake()
      {
         GameObject newShadow = Instantiate( ShadowPrefab, transform, false );
         // Offset.y maps to local Z, so Offset (1, 2) gives local position (1, 0, 2).
         newShadow.transform.localPosition = new Vector3( Offset.x, 0f, Offset.y );
         newShadow.transform.localScale = new Vector3( Size.x, 1f, Size.y );
      }

      private void OnDrawGizmosSelected()
      {
         Gizmos.color = Color.yellow;
         Gizmos.matrix = transform.localToWorldMatrix;
         Gizmos.DrawWireCube( new Vector3( Offset.x, 0f, Offset.y ), new Vector3( Size.x, 0f, Size.y ) );
      }
   }
}
