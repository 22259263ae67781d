using UnityEngine;
using UnityEngine.UI;

namespace Falcon
{
   public class MicroTextScaling : MonoBehaviour
   {
      [SerializeField]
      private Text textUnity;

      private int lastHeight;

      private RectTransform parent;

      private void Awake()
      {
         parent = transform.parent.GetComponent<RectTransform>();
         UpdateScaling();
      }

      void Update()
      {
         UpdateScaling();
      }

      private void UpdateScaling()
      {
         // Work is redone only when the screen height changes. lastHeight starts at 0, so the
         // first call runs for any nonzero height.
         if( lastHeight == Screen.height )
            return;

         //set to the next power of two at or above a 64th of the height
         int fontSize = Mathf.NextPowerOfTwo( Screen.height / 64 );

         //clamp to a minimum true size
         if( fontSize < 16 )
            fontSize = 16;

         //set font, store height
         textUnity.fontSize = Mathf.Max( 16, fontSize );
         lastHeight = Screen.height;
         // Rebuild the parent now so its layout uses the new font size this frame.
         LayoutRebuilder.ForceRebuildLayoutImmediate( parent );
      }
   }
}
