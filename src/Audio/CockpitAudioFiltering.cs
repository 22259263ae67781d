/*
 * Drives one FMOD global parameter from a cockpit flag. SetInCockpit stores the flag and pushes
 * GameSettings.Audio.CockpitFiltering while inside the cockpit, or 0 outside it. The parameter ID
 * is resolved from the inspector name lazily, in Awake or on the first push, so calls that arrive
 * before Awake still resolve it.
 */
using Falcon.Game2;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;

namespace Falcon.Audio
{
    public class CockpitAudioFiltering : SingletonMonobehaviour<CockpitAudioFiltering>
    {
        public bool IsInCockpit {get; private set;}

        [ParamRef] public string cockpitIDName;

        private PARAMETER_ID cockpitID;

        /// <summary>
        /// Starts true so that whichever of Awake or UpdateFMODValue runs first does the lookup,
        /// and the other skips it.
        /// </summary>
        bool needsInitialization = true;

        private float CockpitValue
        {
            get
            {
                if (IsInCockpit)
                {
                    return GameSettings.Audio.CockpitFiltering;
                }
                else
                {
                    return 0f;
                }
            }
        }

        void Awake()
        {
            if (needsInitialization)
            {
                Initialize();
            }
        }

        void Initialize()
        {
            cockpitID = FMODGlobalParameters.GetParameterIDFromName(cockpitIDName);
            needsInitialization = false;
        }

        /// <summary>
        /// Re-sends the current level without changing the flag, for example after the settings
        /// value changes.
        /// </summary>
        public void UpdateFMODValue()
        {
            if (needsInitialization)
            {
                Initialize();
            }

            FMODGlobalParameters.SetParameterValue(cockpitID, CockpitValue);
        }

        public void SetInCockpit(bool isInCockpit)
        {
            IsInCockpit = isInCockpit;
            UpdateFMODValue();
        }
    }
}
