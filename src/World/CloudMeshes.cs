/*
 * Scatters two layers of cloud prefabs at fixed altitudes and keeps them drifting with the wind
 * around this object, which follows the active camera whenever FlightGame has one.
 * InitializeClouds fills both lists and ClearClouds destroys them; until InitializeClouds runs,
 * Update has nothing to move. Each frame the clouds move with the wind and wrap to stay within a
 * square of CloudArea centred on this object, giving an endless field.
 */
using System;
using System.Collections.Generic;
using Falcon.Game2;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Falcon.World
{
   public class CloudMeshes : MonoBehaviour
   {
      [SerializeField]
      private List<GameObject> CloudPrefabs = new List<GameObject>();
      public float Layer1Altitude = 5000;
      public float Layer2Altitude = 8000;
      public int Count = 100;
      public float Scale = 250;
      public float CloudArea = 15000f;

      private List<Transform> clouds1 = new List<Transform>();
      private List<Transform> clouds2 = new List<Transform>();

      /// <summary>
      /// Half of CloudArea; it is set in InitializeLayer and used by UpdateLayer for wrapping, so
      /// the 25000 default applies only until clouds are initialized.
      /// </summary>
      private float halfSize = 25000f;

      private void Update()
      {
         if( FlightGame.Instance != null && FlightGame.Instance.Cameras.ActiveCamera != null )
         {
            transform.position = FlightGame.Instance.Cameras.ActiveCamera.transform.position;
         }

         UpdateLayer( clouds1, Layer1Altitude );
         UpdateLayer( clouds2, Layer2Altitude );
      }

      public void InitializeClouds()
      {
         // The returned lists replace the fields, because InitializeLayer allocates new lists
         // rather than refilling the ones passed in.
         clouds1 = InitializeLayer( clouds1, Layer1Altitude );
         clouds2 = InitializeLayer( clouds2, Layer2Altitude );
      }

      public void ClearClouds()
      {
         ClearLayer( clouds1 );
         ClearLayer( clouds2 );
      }

      private void ClearLayer( List<Transform> cloudLayer )
      {
         foreach( Transform child in cloudLayer )
         {
            Destroy( child.gameObject );
         }

         cloudLayer.Clear();
      }

      private List<Transform> InitializeLayer( List<Transform> cloudLayer, float altitude )
      {
         ClearLayer( cloudLayer );
         halfSize = CloudArea / 2f;
         cloudLayer = new List<Transform>( Count );

         for( int i = 0; i < Count; i++ )
         {
            // Prefabs are cycled in order, so with 3 prefabs the fourth cloud reuses the first; at
            // least one prefab is needed when Count is above zero.
            var prefab = CloudPrefabs[ i % CloudPrefabs.Count ];
            var p = new Vector3( Random.Range( -halfSize, halfSize ), altitude, Random.Range( -halfSize, halfSize ) );
            var r = Quaternion.AngleAxis( Random.Range( 0f, 360f ), Vector3.up );
            var c = Instantiate( prefab, p, r );
            c.transform.localScale = Vector3.one * Scale;
            cloudLayer.Add( c.transform );
         }

         return cloudLayer;
      }

      private void UpdateLayer( List<Transform> cloudLayer, float layerAltitude )
      {
         var startPosition = transform.position;

         foreach( Transform child in cloudLayer )
         {
            var position = child.position;
            position += Environment.Instance != null ? Environment.Instance.WindVelocityMS * Time.deltaTime : Vector3.zero;

            // Each loop shifts a cloud by the full width until it lies within halfSize of the
            // centre; with CloudArea 15000, a cloud 8000 left of the centre moves to 7000 right of
            // it.
            while( position.x < startPosition.x - halfSize )
               position.x += halfSize * 2f;

            while( position.x > startPosition.x + halfSize )
               position.x -= halfSize * 2f;

            while( position.z < startPosition.z - halfSize )
               position.z += halfSize * 2f;

            while( position.z > startPosition.z + halfSize )
               position.z -= halfSize * 2f;

            // Altitude is reset every frame, so the wind's vertical component never moves a layer.
            position.y = layerAltitude;

            child.position = position;
         }
      }
   }
}
