/*
 * Wraps one FMOD Studio bus, found by its path, and caches its volume. Reads come from the cache,
 * while writes go to both FMOD and the cache.
 */
using FMOD;
using FMODUnity;

namespace Falcon.Audio
{
    public class AudioMixerBus
    {
        private float volume;
        private FMOD.Studio.Bus bus;

        public float Volume 
        { 
            get
            {
                return volume;
            }
            set
            {
                // The result of setVolume is not checked, so the cache takes the new value even if
                // FMOD rejects it.
                bus.setVolume(value);
                volume = value;
            }
        }

        public AudioMixerBus(string path)
        {
            volume = 1.0f;
            bus = RuntimeManager.GetBus(path);
            // Replaces the 1.0 default with FMOD's current bus volume. A failure is only logged,
            // and construction still completes.
            RESULT result = bus.getVolume(out volume);
            if (result != RESULT.OK)
            {
                UnityEngine.Debug.LogWarning(result);
            }
        }
    }
}
