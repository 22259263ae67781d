/*
 * Creates one shared AudioMixerBus for each of seven FMOD bus paths, so code elsewhere can read or
 * set the volume of a mixer group. The paths nest below Master and External.
 */
using UnityEngine;

namespace Falcon.Audio
{
    public static class AudioLevels
    {
        /// <summary>
        /// Static initializers run the first time the class is touched. At that point each
        /// constructor looks its bus up through RuntimeManager and reads the bus's current volume.
        /// </summary>
        public static AudioMixerBus Master {get; private set;} = new AudioMixerBus("bus:/Master");
        public static AudioMixerBus External {get; private set;} = new AudioMixerBus("bus:/Master/External");
        public static AudioMixerBus Explosions {get; private set;} = new AudioMixerBus("bus:/Master/External/Explosions");
        public static AudioMixerBus JetEngines {get; private set;} = new AudioMixerBus("bus:/Master/External/JetEngines");
        public static AudioMixerBus SoundEffects {get; private set;} = new AudioMixerBus("bus:/Master/External/SoundEffects");
        public static AudioMixerBus VehicleEngines {get; private set;} = new AudioMixerBus("bus:/Master/External/VehicleEngines");
        public static AudioMixerBus Weapons {get; private set;} = new AudioMixerBus("bus:/Master/External/Weapons");
    }
}
