/*
 * Plays a looping gun-fire event and drives its IsGunFiring parameter from the gun's firing state.
 * Start creates the event at the gun's transform. Update compares whether the gun is firing with
 * ammo against the previous frame and starts or stops the sound only when that changes. The gun
 * reference can be filled in from a parent object by AutoAssignReferences, and the event is
 * released when the object is destroyed.
 */
using UnityEngine;
using FMOD.Studio;
using Falcon.Weapons;

namespace Falcon.Audio
{
    public class GunAudioLooping : MonoBehaviour, IAutoReferenceAssignable
    {
        [SerializeField, FMODUnity.EventRef] string gunFireName = "";
        [SerializeField] Gun gun = null;
        [Tooltip("If the sound doesn't seem to work or has the wrong position, try settingthis to on. I don't know why some sounds need this and others don't.")]
        public bool ForceSpatialUpdate;

        bool wasFiring = false;
        FMODSoundEvent fireSound;
        PARAMETER_ID isGunFiringID;
        
        void Start()
        {
            // The gun must be assigned before Start, because its transform is read here.
            fireSound = new FMODSoundEvent(gunFireName, false, gun.transform, null);
            isGunFiringID = fireSound.GetParameterID("IsGunFiring");
        }

        void Update()
        {
            // Start or stop the sound when the Gun's firing state changes
            bool isFiring = gun.IsFiring && gun.HasAmmo;
            // Example: wasFiring false and isFiring true calls StartSound once; later frames with
            // the trigger still held do nothing until firing stops.
            if (wasFiring != isFiring) 
            {
                if (isFiring)
                    StartSound();
                else  
                    StopSound();

                wasFiring = isFiring;
            }
        }

        void FixedUpdate()
        {
            if (ForceSpatialUpdate)
                fireSound.UpdateSpatialAuto(gun.transform, null);
        }

        void OnDestroy()
        {
            if (fireSound != null)
                fireSound.Release();

            gun = null;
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

        void StartSound()
        {
            fireSound.Play();
            fireSound.SetParameterByID(isGunFiringID, true);
        }

        /// <summary>
        /// Only the loop flag is cleared; ending the sound is left to the FMOD event.
        /// </summary>
        void StopSound()
        {
            fireSound.SetParameterByID(isGunFiringID, false);
        }
    }
}
