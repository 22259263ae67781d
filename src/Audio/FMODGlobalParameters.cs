/*
 * Resolves FMOD Studio global parameter names to IDs through a static cache, and sets parameter
 * values on the Studio system. FMOD is queried only when a name is missing from the cache. The
 * name-based setter reuses that same lookup.
 */
using FMOD;
using FMODUnity;
using System.Collections.Generic;
using System;
using UnityEngine;

namespace Falcon.Audio
{
    /// <summary>
    /// Helper class for doing things with FMOD's global parameters.
    /// </summary>
    public static class FMODGlobalParameters
    {
        /// <summary>
        /// Shared by every caller for the life of the process. Only successful lookups are stored,
        /// so a failing name is queried from FMOD again on each call.
        /// </summary>
        private static Dictionary<string, FMOD.Studio.PARAMETER_ID> nameToID = new Dictionary<string, FMOD.Studio.PARAMETER_ID>();

        public static FMOD.Studio.PARAMETER_ID GetParameterIDFromName(string name)
        {
            FMOD.Studio.PARAMETER_ID parameterID;
            if (nameToID.TryGetValue(name, out parameterID))
            {
                return parameterID;
            }
            FMOD.Studio.PARAMETER_DESCRIPTION description;
            FMOD.RESULT result = RuntimeManager.StudioSystem.getParameterDescriptionByName(name, out description);
            if (result != FMOD.RESULT.OK)
            {
                UnityEngine.Debug.LogError(String.Format("Could not get parameter {0}.\n{1}", name, result));
                // On failure a default ID is returned and not cached. The caller gets no
                // exception, only the logged error.
                return new FMOD.Studio.PARAMETER_ID();
            }
            else
            {
                // Add cannot hit a duplicate key here, because TryGetValue just missed this name.
                nameToID.Add(name, description.id);
                return description.id;
            }
        }

        public static void SetParameterValue(FMOD.Studio.PARAMETER_ID id, float value)
        {
            RESULT result = RuntimeManager.StudioSystem.setParameterByID(id, value);
            if (result != RESULT.OK)
            {
                UnityEngine.Debug.LogWarning(String.Format("Could not set parameter.\n{0}", result));
            }
        }

        /// <summary>
        /// If the name cannot be resolved, the error is logged inside GetParameterIDFromName, and
        /// the set call is still made with the returned default ID.
        /// </summary>
        public static void SetParameterValue(string parameterName, float value)
        {
            FMOD.Studio.PARAMETER_ID id =  GetParameterIDFromName(parameterName);
            RESULT result = RuntimeManager.StudioSystem.setParameterByID(id, value);
            if (result != RESULT.OK)
            {
                UnityEngine.Debug.LogWarning(String.Format("Could not set parameter.\n{0}", result));
            }
        }
    }
}
