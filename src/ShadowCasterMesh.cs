/*
 * Spawns one shadow from a prefab in Awake, points it at this transform, multiplies its scale by
 * Scale, hides it from the hierarchy and applies ShouldStartActive.
 */
using UnityEngine;

namespace Falcon
{
   public class ShadowCasterMesh : MonoBehaviour
   {
      public Shadow ShadowPrefab;

      public float Scale = 1f;
      public bool ShouldStartActive = true;

      private GameObject shadow;

      private void Awake()
      {
         Shadow newShadow = Instantiate( ShadowPrefab );
         newShadow.ShadowSource = transform;
         newShadow.transform.localScale *= Scale;
         newShadow.gameObject.hideFlags = HideFlags.HideInHierarchy;
         shadow = newShadow.gameObject;

         SetShadowVisible( ShouldStartActive );
      }

      public void SetShadowVisible( bool isVisible )
      {
         // Does nothing before Awake has run or once the shadow object is destroyed.
         if( shadow != null )
            shadow.SetActive( isVisible );
      }
   }
}
