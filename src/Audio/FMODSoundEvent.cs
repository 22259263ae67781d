/*
 * Owns one FMOD Studio event instance created from an event path. It can start the instance
 * immediately and attach it to a Transform and Rigidbody, so FMOD follows that object's 3D
 * position. It adds playback control, state queries, manual 3D updates and per-instance parameter
 * lookup with IDs cached by name. Static helpers fire one-shot sounds that are not kept. Release
 * stops the instance immediately and frees it, and the finalizer also calls release.
 */
using FMODUnity;
using STOP_MODE = FMOD.Studio.STOP_MODE;
using PLAYBACK_STATE = FMOD.Studio.PLAYBACK_STATE;
using FMOD;
using UnityEngine;
using System.Collections.Generic;
using FMOD.Studio;

namespace Falcon.Audio
{
    public class FMODSoundEvent
    {
        public string EventName {get; private set;} = "";

        private FMOD.Studio.EventInstance soundEvent;

        public FMOD.Studio.EventInstance EventInstance => soundEvent;

        private FMOD.Studio.EventDescription eventDescription;

        public FMODSoundEvent(string eventName, bool playOnStart, Transform transform, Rigidbody rigidbody)
        {
            EventName = eventName;
            soundEvent = RuntimeManager.CreateInstance(EventName);
            // The description is kept for GetParameterID, which reads parameter IDs from the
            // description rather than from the instance.
            soundEvent.getDescription(out eventDescription);
            if (playOnStart)
                soundEvent.start();
            if(transform!= null)
                AttachToGameObject(transform, rigidbody);

            // GetParameterID relies on this dictionary being non-null.
            nameToParamID = new Dictionary<string, PARAMETER_ID>();
        }

        /// <summary>
        /// Runs on the garbage collector's finalizer thread, at an unpredictable time after the
        /// object becomes unreachable. It releases the instance without stopping it first.
        /// </summary>
        ~ FMODSoundEvent () 
        {
            soundEvent.release();
        }

        /// <summary>
        /// No instance is kept, so these sounds cannot be stopped, moved or changed through this
        /// class.
        /// </summary>
        public static void PlayOneShot(string eventName, Vector3 position)
        {
            RuntimeManager.PlayOneShot(eventName, position);
        }

        public static void PlayOneShot(System.Guid guid, Vector3 position)
        {
            RuntimeManager.PlayOneShot(guid, position);
        }

        public static void PlayOneShotAttached(string eventName, GameObject gameObject)
        {
            RuntimeManager.PlayOneShotAttached(eventName, gameObject);
        }
        public static void PlayOneShotAttached(System.Guid guid, GameObject gameObject)
        {
            RuntimeManager.PlayOneShotAttached(guid, gameObject);
        }


        public void AttachToGameObject(Transform transform, Rigidbody rigidbody)
        {
            RuntimeManager.AttachInstanceToGameObject(soundEvent, transform, rigidbody);
        }

        public RESULT Play()
        {
            return soundEvent.start();
        }

        /// <summary>
        /// ALLOWFADEOUT lets the event's fade-out play. Its STOPPING state is not counted by
        /// IsPlaying, so the sound reads as stopped while it is still fading.
        /// </summary>
        public RESULT Stop()
        {
            return soundEvent.stop(STOP_MODE.ALLOWFADEOUT);
        }

        public RESULT Stop(STOP_MODE stopMode)
        {
            return soundEvent.stop(stopMode);
        }

        public bool IsPlaying
        {
            get
            {
                PLAYBACK_STATE state;
                soundEvent.getPlaybackState(out state);
                // Only PLAYING and STARTING count as playing. SUSTAINING, STOPPING and STOPPED all
                // make IsStopped true.
                return state == PLAYBACK_STATE.PLAYING || state == PLAYBACK_STATE.STARTING;
            }
        }

        public bool IsStopped
        {
            get
            {
                return !IsPlaying;
            }
        }

        public void Release()
        {
            soundEvent.stop(STOP_MODE.IMMEDIATE);
            soundEvent.release();
        }

        public void UpdateSpatialAuto(Transform transform, Rigidbody rigidbody)
        {
            // Sets position and velocity once from the given objects. Unlike AttachToGameObject,
            // this must be called again whenever they move.
            soundEvent.set3DAttributes(RuntimeUtils.To3DAttributes(transform, rigidbody));
        }

        public void UpdateSpatial(ATTRIBUTES_3D attributes3D)
        {
            soundEvent.set3DAttributes(attributes3D);
        }

        private Dictionary<string, FMOD.Studio.PARAMETER_ID> nameToParamID;

        /// <summary>
        /// The first lookup for a name queries the event description and caches the ID. Later
        /// lookups for that name return the cached ID without calling FMOD.
        /// </summary>
        public FMOD.Studio.PARAMETER_ID GetParameterID(string parameterName)
        {
            if (nameToParamID.ContainsKey(parameterName))
            {
                return nameToParamID[parameterName];
            }

            FMOD.Studio.PARAMETER_DESCRIPTION description;
            eventDescription.getParameterDescriptionByName(parameterName, out description);
            FMOD.Studio.PARAMETER_ID id = description.id;
            nameToParamID.Add(parameterName, id);

            return id;
        }

        public void SetParameterByID(PARAMETER_ID id, float value, bool ignoreSeekSpeed = false)
        {
            soundEvent.setParameterByID(id, value, ignoreSeekSpeed);
        }

        /// <summary>
        /// Maps true to 1 and false to 0, for on/off parameters.
        /// </summary>
        public void SetParameterByID(PARAMETER_ID id, bool value, bool ignoreSeekSpeed = false)
        {
            soundEvent.setParameterByID(id, value ? 1.0f : 0.0f, ignoreSeekSpeed);
        }
    }
}
