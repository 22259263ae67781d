/*
 * Drives a gun's fire sound in one of two modes chosen by Initialize. In one-shot mode, each
 * Gun.OnFired plays the event once at the gun's position. In looping mode, Update watches whether
 * the gun is firing with ammo and toggles the IsGunFiring parameter on each change. Every play
 * method returns early until an Initialize call has succeeded. Calling Initialize again releases
 * the previous event and unhooks its listener before building the new one.
 */
using FMOD.Studio;
using Falcon.Weapons;
using UnityEngine;

namespace Falcon.Audio
{
    public class GunAudio : MonoBehaviour, IAutoReferenceAssignable
    {
        [SerializeField] Gun gun;
        [Tooltip("If the sound doesn't seem to work or has the wrong position, try settingthis to on. I don't know why some sounds need this and others don't.")]
        public bool ForceSpatialUpdate;

        FMODSoundEvent fireSound;
        PARAMETER_ID isGunFiringID;

        bool isLooping;
        bool wasFiring;
        bool isInitialized;

        void Update()
        {
            // One-shot mode is driven by the OnFired listener, so polling the firing state is
            // skipped.
            if (!isLooping)
                return;

            // Holding the trigger on an empty gun counts as not firing, so the loop stops when
            // ammo runs out.
            var isFiring = gun.IsFiring && gun.HasAmmo;
            if (isFiring != wasFiring)
            {
                if (isFiring)
                    StartSound();
                else
                    StopSound();

                // Start or stop is called only when the firing state changes, not on every frame.
                wasFiring = isFiring;
            }
        }

        void FixedUpdate()
        {
            if (ForceSpatialUpdate && isInitialized)
                fireSound.UpdateSpatialAuto(gun.transform, null);
        }

        void OnDestroy()
        {
            if (fireSound != null)
                fireSound.Release();

            gun.OnFired.RemoveListener(PlaySound);
            gun = null;
        }

        public void Initialize(string audioName, bool isLooping)
        {
            this.isLooping = isLooping;

            if (fireSound != null)
            {
                fireSound.Release();
                // The old listener is removed before a new one may be added, so repeated
                // Initialize calls don't leave PlaySound subscribed twice.
                gun.OnFired.RemoveListener(PlaySound);
            }

            try
            {
                // If the event path is not found, the exception is caught below and logged.
                fireSound = new FMODSoundEvent(audioName, false, gun.transform, null);
                isGunFiringID = fireSound.GetParameterID("IsGunFiring");

                if (!isLooping)
                    gun.OnFired.AddListener(PlaySound);

                isInitialized = true;
            }
            catch (FMODUnity.EventNotFoundException e)
            {
                Debug.LogError(e);
            }
        }

        public void AutoAssignReferences()
        {
            if (gun == null)
            {
                gun = GetComponentInParent<Gun>();

                if (gun != null)
                    AutoAssign.Log(gameObject, gun.name, "Gun");
            }

            AutoAssign.SetDirty(this);
        }

        public void PlaySound()
        {
            if (!isInitialized)
                return;

            // The position is refreshed just before playing, so the one-shot starts at the gun's
            // current location.
            fireSound.UpdateSpatialAuto(gun.transform, null);
            fireSound.Play();
        }

        public void StartSound()
        {
            if (!isInitialized)
                return;

            fireSound.Play();
            fireSound.SetParameterByID(isGunFiringID, true);
        }

        public void StopSound()
        {
            if (!isInitialized)
                return;

            fireSound.SetParameterByID(isGunFiringID, false);
        }
    }
}
