/*
 * Bundles one barrel's setup: its owning Target, barrel and fire-point transforms, rigidbody,
 * muzzle flash prefab, and the aim-assist and recoil settings with their angle, force, distance
 * and recovery values.
 */
using Falcon.Targeting;
using UnityEngine;

namespace Falcon.Weapons
{
    public struct BarrelProperties
    {
        public Falcon.Targeting.Target Owner;
        public Transform Transform;
        public Transform FirePoint;
        public Rigidbody Rigidbody;
        public ParticleSystem MuzzleFlashPrefab;
        public bool UseAimAssist;
        public float AimAssistAngle;
        public bool UseRecoil;
        public float RecoilForce;
        public float RecoilDistance;
        public float RecoilRecovery;
    }
}
