/*
 * Drives a procedural shake on this object's local rotation from a per-instance trauma value held
 * between 0 and 1. Callers raise trauma through the instance methods. The static helpers do the
 * same for every enabled instance at once by walking a shared registry that OnEnable and OnDisable
 * keep up to date. Each frame, Update turns trauma into noise-driven Euler angles and then lets
 * trauma decay toward zero.
 */
using System;
using System.Collections.Generic;
using Falcon.Utilities;
using UnityEngine;

namespace Falcon.Game2.Cameras
{
    public class CameraShake : MonoBehaviour
    {
        public float MaxAngle = 2;
        public float MaxRoll = 1;
        public float ShakeSpeed = 15;
        public float TraumaFalloffSpeed = 3f;
        
        private float trauma;
        private float seed;
        
        /// <summary>
        /// Shared by all instances and holding only components between OnEnable and OnDisable, so
        /// disabled cameras ignore the static shake calls.
        /// </summary>
        private static List<CameraShake> allCameras = new List<CameraShake>();

        private void Awake()
        {
            // Gives each instance its own input offset into the noise so separate cameras do not
            // move in step.
            seed = UnityEngine.Random.Range(-100f, 100f);
        }

        private void OnEnable()
        {
            allCameras.Add(this);
        }
        
        private void OnDisable()
        {
            allCameras.Remove(this);
        }

        public void Update()
        {
            Vector3 shake = Perlin.NoiseVec3(seed, Time.time * ShakeSpeed);
            // Trauma scales the angle linearly, so trauma 0 yields a zero rotation; the assignment
            // below replaces this transform's local rotation every frame.
            Vector3 newLocalEuler = trauma * MaxAngle * shake * GameSettings.Camera.CameraShake;
            transform.localEulerAngles = newLocalEuler;
            
            trauma = SmoothDamp.Move(trauma, 0, TraumaFalloffSpeed, Time.deltaTime);
        }

        public void SetCameraMinShake(float shake)
        {
            // Only ever raises trauma: with trauma 0.4, a shake of 0.7 sets 0.7, a shake of 1.5 is
            // clamped to 1, and a shake of 0.2 leaves 0.4.
            if (trauma < shake)
            {
                trauma = Mathf.Clamp01(shake);
            }
        }
        
        public void AddCameraShake(float shake)
        {
            trauma += shake;
            trauma = Mathf.Clamp01(trauma);
        }
        
        public void AddCameraShakeFromPosition(Vector3 position, float minRadius, float maxRadius, float shake)
        {
            float distance = Vector3.Distance(position, transform.position);
            // The distance is mapped through Maths.Remap with the two radii and the output pair 1
            // and 0, and the result scales the shake before AddCameraShake clamps the sum.
            float shakeAmount = Maths.Remap(minRadius, maxRadius, 1, 0, distance);
            AddCameraShake(shake * shakeAmount);
        }
        
        public void SetCameraMinShakeFromPosition(Vector3 position, float minRadius, float maxRadius, float shake)
        {
            float distance = Vector3.Distance(position, transform.position);
            float shakeAmount = Maths.Remap(minRadius, maxRadius, 1, 0, distance);
            SetCameraMinShake(shake * shakeAmount);
        }
        
        public static void AddShake(float shake)
        {
            foreach (CameraShake camera in allCameras)
                camera.AddCameraShake(shake);
        }
        
        public static void SetMinShake(float shake)
        {
            foreach (CameraShake camera in allCameras)
                camera.SetCameraMinShake(shake);
        }
        
        public static void SetMinShakeAtPosition(Vector3 position, float minRadius, float maxRadius, float shake)
        {
            foreach (CameraShake camera in allCameras)
                camera.SetCameraMinShakeFromPosition(position, minRadius, maxRadius, shake);
        }

        public static void AddShakeAtPosition(Vector3 position, float minRadius, float maxRadius, float shake)
        {
            foreach (CameraShake camera in allCameras)
                camera.AddCameraShakeFromPosition(position, minRadius, maxRadius, shake);
        }
    }
}
