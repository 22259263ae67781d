// Stand-in for FMOD for Unity's StudioEventEmitter: plays its Event (attached to its transform) on Play or on
// its PlayEvent, stops and releases it on Stop or on its StopEvent; parameters go to the playing instance.
using System;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    public enum EmitterGameEvent
    {
        None,
        ObjectStart,
        ObjectDestroy,
        ObjectEnable,
        ObjectDisable
    }

    public class StudioEventEmitter : MonoBehaviour
    {
        [EventRef] public string Event = "";
        public EmitterGameEvent PlayEvent = EmitterGameEvent.None;
        public EmitterGameEvent StopEvent = EmitterGameEvent.None;

        [NonSerialized] EventDescription m_Description;
        [NonSerialized] EventInstance m_Instance;

        public EventDescription EventDescription => m_Description;

        public EventInstance EventInstance => m_Instance;

        void Start() => HandleGameEvent(EmitterGameEvent.ObjectStart);

        void OnEnable() => HandleGameEvent(EmitterGameEvent.ObjectEnable);

        void OnDisable() => HandleGameEvent(EmitterGameEvent.ObjectDisable);

        // An instance still playing when its emitter goes keeps playing where it was left.
        void OnDestroy()
        {
            HandleGameEvent(EmitterGameEvent.ObjectDestroy);
            if (m_Instance.isValid()) RuntimeManager.Detach(m_Instance);
        }

        void HandleGameEvent(EmitterGameEvent gameEvent)
        {
            if (gameEvent == PlayEvent) Play();
            if (gameEvent == StopEvent) Stop();
        }

        public void Play()
        {
            if (string.IsNullOrEmpty(Event)) return;
            if (!m_Description.isValid()) m_Description = RuntimeManager.GetEventDescription(Event);
            if (!m_Instance.isValid())
            {
                m_Instance = m_Description.CreateInstance();
                RuntimeManager.AttachInstanceToGameObject(m_Instance, transform, GetComponent<Rigidbody>());
            }
            m_Instance.start();
        }

        public void Stop()
        {
            if (!m_Instance.isValid()) return;
            // This always asks for a fade-out, as FMOD's emitter does with its AllowFadeout field
            // at its default of true. This stub has no such field, and here stop ends playback at
            // once.
            m_Instance.stop(STOP_MODE.ALLOWFADEOUT);
            m_Instance.release();
            m_Instance = default;
        }

        public bool IsPlaying()
        {
            if (!m_Instance.isValid()) return false;
            m_Instance.getPlaybackState(out PLAYBACK_STATE state);
            return state != PLAYBACK_STATE.STOPPED;
        }

        public void SetParameter(string name, float value, bool ignoreseekspeed = false)
        {
            if (m_Instance.isValid()) m_Instance.setParameterByName(name, value, ignoreseekspeed);
        }

        public void SetParameter(PARAMETER_ID id, float value, bool ignoreseekspeed = false)
        {
            if (m_Instance.isValid()) m_Instance.setParameterByID(id, value, ignoreseekspeed);
        }
    }
}
