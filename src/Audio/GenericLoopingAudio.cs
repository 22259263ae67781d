/*
 * Wraps one FMOD event whose looping is controlled by a boolean parameter. StartSound plays the
 * event and sets the parameter true, and StopSound sets it false. The event instance and the
 * parameter ID are created in Start, so StartSound, StopSound and FixedUpdate depend on Start
 * having run. The instance is released when the object is destroyed.
 */
using FMOD.Studio;
using UnityEngine;

namespace Falcon.Audio
{
    public class GenericLoopingAudio : MonoBehaviour
    {
        [SerializeField, FMODUnity.EventRef] string eventName = "";
        [Tooltip("If the sound doesn't seem to work or has the wrong position, try settingthis to on. I don't know why some sounds need this and others don't.")]
        public bool PlayOnStart;
        [Tooltip("Use the Rigidbody to provide velocity information to this sound event. Needed for anything that will be using the doppler effect.")]
        public bool UseRigidbody;
        [Tooltip("If the sound doesn't seem to work or has the wrong position, try settingthis to on. I don't know why some sounds need this and others don't.")]
        public bool ForceSpatialUpdate;
        [SerializeField, Tooltip("This parameter is set to true when the StartSound is called, and set to false when StopSound is called.")]
        string isLoopingParam = "";

        FMODSoundEvent loopingSound;
        PARAMETER_ID loopingID;
    Rigidbody rigid;

        void Start()
        {
            // With UseRigidbody off, no Rigidbody is passed, so the event receives no velocity for
            // Doppler.
            rigid = UseRigidbody ? GetComponentInParent<Rigidbody>() : null;
            loopingSound = new FMODSoundEvent(eventName, PlayOnStart, transform, rigid);
            // The parameter ID is resolved once here and reused by every later StartSound and
            // StopSound call.
            loopingID = loopingSound.GetParameterID(isLoopingParam);
        }

        void FixedUpdate()
        {
            if (ForceSpatialUpdate)
                loopingSound.UpdateSpatialAuto(transform, rigid);
        }

        void OnDestroy()
        {
            if (loopingSound != null)
                loopingSound.Release();
        }

        public void StartSound()
        {
            loopingSound.Play();
            loopingSound.SetParameterByID(loopingID, true);
        }

        public void StopSound()
        {
            // Only the loop flag is cleared; the event itself is not stopped here, so how it ends
            // is up to the FMOD event.
            loopingSound.SetParameterByID(loopingID, false);
        }
    }
}
