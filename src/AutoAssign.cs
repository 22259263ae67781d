using UnityEngine;

namespace Falcon
{
   public static class AutoAssign
   {
      public static void Log( GameObject source, string reference, string assignedToField )
      {
         Debug.Log( $"{source}: Auto assigned {reference} to {assignedToField}." );
      }

      public static void SetDirty( Object target )
      {
#if UNITY_EDITOR
         UnityEditor.EditorUtility.SetDirty( target );
         if( target is Component component )
            UnityEditor.EditorUtility.SetDirty( component.gameObject );
         UnityEditor.SceneManagement.EditorSceneManager.MarkSceneDirty( UnityEditor.SceneManagement.EditorSceneManager.GetActiveScene() );
#endif
      }
   }
}
