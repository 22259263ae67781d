/*
 * Runs three engine sound layers, cockpit, external and distant, for one jet engine; each layer is
 * a StudioEventEmitter added at runtime. Each frame, UpdateAudio turns the public spool, throttle
 * and afterburner fields into an RPM value on a 0–100 scale and an afterburn value. It then picks
 * the layers: a player-owned engine heard from the cockpit plays only the cockpit layer, and every
 * other case plays the external and distant layers. Nothing runs until InitializeWithEventName has
 * been called, either from Awake or by another caller.
 */
using FMOD;
using FMOD.Studio;
using UnityEngine;

namespace Falcon.Audio
{
    public class JetEngineAudio : MonoBehaviour
    {
        [SerializeField, FMODUnity.EventRef] string cockpitSoundName = "";
        [SerializeField, FMODUnity.EventRef] string engineSoundName = "";
        [SerializeField, FMODUnity.EventRef] string distantSoundName = "";
        public bool IsSpooling = false;
        public bool IsRunning = true;
        public bool IsPlayerOwned = false;
        /// <summary>
        /// SpoolState, Throttle and Afterburner are used as Mathf.Lerp factors, so values outside
        /// 0–1 are clamped.
        /// </summary>
        public float SpoolState = 0;
        public float Throttle = 0;
        public float Afterburner = 0;
        /// <summary>
        /// IdleRPM is on the same 0–100 scale as the RPM parameter; it is the top of the spool-up
        /// range and the bottom of the throttle range.
        /// </summary>
        public float IdleRPM = 60;
        [SerializeField] bool InitializeOnAwake = false;

        EngineAudioEvent cockpitAudio;
        EngineAudioEvent externalAudio;
        EngineAudioEvent distantAudio;
        bool wasAudioInitialized = false;
        /// <summary>
        /// Set on application quit so that OnDestroy skips stopping the emitters during shutdown.
        /// </summary>
        bool isQuitting;

        void Awake()
        {
            if (InitializeOnAwake)
                InitializeWithEventName(cockpitSoundName, engineSoundName, distantSoundName);
        }

        void Update()
        {
            UpdateAudio();
        }

        void OnDestroy()
        {
            if (isQuitting || !wasAudioInitialized)
                return;

            cockpitAudio.Stop();
            externalAudio.Stop();
            distantAudio.Stop();
        }

        void OnApplicationQuit()
        {
            isQuitting = true;
        }

        public void InitializeWithEventName(string cockpitEventName, string externalEventName, string distantEventName)
        {
            // An empty external name aborts setup: no emitters are created and UpdateAudio stays
            // idle. The cockpit and distant names are not checked.
            if (externalEventName.Length == 0)
                return;

            cockpitAudio = new EngineAudioEvent(cockpitEventName, gameObject);
            externalAudio = new EngineAudioEvent(externalEventName, gameObject);
            distantAudio = new EngineAudioEvent(distantEventName, gameObject);

            wasAudioInitialized = true;
        }

        public void UpdateAudio()
        {
            if (!wasAudioInitialized)
                return;

            // Example with IdleRPM 60: spooling at SpoolState 0.5 gives 30, running at Throttle
            // 0.5 gives 60 + 40 × 0.5 = 80, and neither spooling nor running gives 0.
            float rpm = 0;
            if (IsSpooling)
                rpm = Mathf.Lerp(0, IdleRPM, SpoolState);
            else if (IsRunning)
                rpm = Mathf.Lerp(IdleRPM, 100, Throttle);

            float afterburn = IsRunning ? Mathf.Lerp(0, 100, Afterburner) : 0;
            // Any afterburner while running pins RPM at full: Afterburner 0.25 gives afterburn 25
            // and rpm 100.
            if (afterburn > 0)
                rpm = 100;

            // Without a CockpitAudioFiltering instance, the listener is treated as outside the
            // cockpit.
            bool isInCockpit = SingletonMonobehaviour<CockpitAudioFiltering>.Instance != null ?
                SingletonMonobehaviour<CockpitAudioFiltering>.Instance.IsInCockpit : false;

            if (IsPlayerOwned)
            {
                if (isInCockpit)
                {
                    cockpitAudio.Play(rpm, afterburn);
                    externalAudio.Stop();
                    distantAudio.Stop();
                }
                else
                {
                    cockpitAudio.Stop();
                    externalAudio.Play(rpm, afterburn);
                    distantAudio.Play(rpm, afterburn);
                }
            }
            else
            {
                cockpitAudio.Stop();
                externalAudio.Play(rpm, afterburn);
                distantAudio.Play(rpm, afterburn);
            }
        }

        /// <summary>
        /// Wraps one emitter and remembers the last RPM and afterburn sent, so FMOD parameters are
        /// written only when a value changes or the emitter restarts.
        /// </summary>
        class EngineAudioEvent 
        {
            public bool IsPlaying => eventEmitter.IsPlaying();

            FMODUnity.StudioEventEmitter eventEmitter;
            float lastRpm;
            float lastAfterburn;
            PARAMETER_ID rpmID;
            PARAMETER_ID afterburnID;

            public EngineAudioEvent(string eventName, GameObject gameObject) 
            {
                // Each layer adds its own emitter to the engine's GameObject, and the emitter
                // starts playing at once, before any parameter is set.
                eventEmitter = gameObject.AddComponent<FMODUnity.StudioEventEmitter>();
                eventEmitter.Event = eventName;
                eventEmitter.Play();

                rpmID = eventEmitter.GetParameterIdByName("RPM");
                afterburnID = eventEmitter.GetParameterIdByName("Afterburn");
                eventEmitter.GetParameterIdByName("EventConeAngle");
            }

            public void Stop() 
            {
                eventEmitter.Stop();
            }

            public void Play(float rpm, float afterburner) 
            {
                if (!eventEmitter.IsPlaying())
                {
                    eventEmitter.Play();
                    // After a restart, the values are applied with ignoreSeekSpeed true, so the
                    // sound jumps straight to the current RPM instead of ramping to it. Later
                    // changes pass false and may ramp at the parameter's seek speed.
                    SetEngineState(rpm, afterburner, true);
                }
                else if (rpm != lastRpm || afterburner != lastAfterburn)
                {
                    SetEngineState(rpm, afterburner, false);
                }

                // The last values are recorded on every call, so a value that is unchanged while
                // playing is not resent.
                lastRpm = rpm;
                lastAfterburn = afterburner;
            }

            void SetEngineState(float rpm, float afterburner, bool ignoreSeekSpeed) 
            {
                eventEmitter.SetParameter(rpmID, rpm, ignoreSeekSpeed);
                eventEmitter.SetParameter(afterburnID, afterburner, ignoreSeekSpeed);
            }
        }
    }

    public static class StudioEventEmitterExtensions 
    {
        /// <summary>
        /// Looks up the named parameter's description on the emitter's EventDescription and returns
        /// its id; the FMOD result code is not examined.
        /// </summary>
        public static PARAMETER_ID GetParameterIdByName(this FMODUnity.StudioEventEmitter emitter, string parameter)
        {
            PARAMETER_DESCRIPTION param;
            emitter.EventDescription.getParameterDescriptionByName(parameter, out param);
            return param.id;
        }
    }
}
