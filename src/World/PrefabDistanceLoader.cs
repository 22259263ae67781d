/*
 * Instantiates a prefab as a child when the main camera comes within LoadDistance and destroys it
 * when the camera leaves that range, checking about twice a second.
 */
using Falcon.Utilities;
using UnityEngine;

namespace Falcon.World
{
   public class PrefabDistanceLoader : MonoBehaviour
   {
      public GameObject ObjectToLoad;
      public float LoadDistance = 500f;
      public bool UseRandomRotation;

      private bool isLoaded;
      private GameObject loadedObject;
      private float lastUpdate;
      private float randomRotation;

      private Vector3 CameraPosition => Camera.main.transform.position;

      private void Awake()
      {
         // A start time up to half a second early staggers the first checks, so many loaders do
         // not test on the same frame.
         lastUpdate = Random.Range( -0.5f, 0f );

         if( UseRandomRotation )
            randomRotation = Random.Range( 0, 3 ) * 90f;
      }

      private void Update()
      {
         if( Time.unscaledTime > lastUpdate + 0.5f )
         {
            bool withinDistance = Maths.IsDistanceCloserThan( transform.position, CameraPosition, LoadDistance );

            // isLoaded makes loading and unloading happen once for each crossing of the distance
            // threshold.
            if( !isLoaded & withinDistance )
            {
               LoadObject();
               isLoaded = true;
            }
            else if( isLoaded && !withinDistance )
            {
               UnloadObject();
               isLoaded = false;
            }

            lastUpdate = Time.unscaledTime;
         }
      }

      private void LoadObject()
      {
         loadedObject = Instantiate( ObjectToLoad, transform.position, Quaternion.AngleAxis( randomRotation, Vector3.up ), transform );
      }

      private void UnloadObject()
      {
         Destroy( loadedObject );
      }
   }
}
