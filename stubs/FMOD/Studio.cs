// Stand-in for FMOD.Studio: the Studio system, event descriptions and instances, mixer buses. An audio device
// that makes no sound: the loaded banks hold every event ("event:/..." or a GUID), bus ("bus:/...") and
// parameter (any non-empty name) that is asked for; instances keep their playback state, parameter values and
// 3D attributes, buses their volume and mute, the system its global parameters and listeners.
using System;
using System.Collections.Generic;

namespace FMOD.Studio
{
    public enum STOP_MODE
    {
        ALLOWFADEOUT,
        IMMEDIATE
    }

    public enum PLAYBACK_STATE
    {
        PLAYING,
        SUSTAINING,
        STOPPED,
        STARTING,
        STOPPING
    }

    public struct PARAMETER_ID
    {
        public uint data1;
        public uint data2;
    }

    public struct PARAMETER_DESCRIPTION
    {
        public string name;
        public PARAMETER_ID id;
    }

    // The parameters of an event, or the global ones: found by name (case-insensitive), each with its own id.
    internal sealed class ParameterTable
    {
        static uint s_NextId;
        readonly Dictionary<string, PARAMETER_DESCRIPTION> m_ByName = new Dictionary<string, PARAMETER_DESCRIPTION>(StringComparer.OrdinalIgnoreCase);
        readonly HashSet<uint> m_Ids = new HashSet<uint>();

        /// <summary>
        /// Any non-empty name is found here, and it is added with a fresh id the first time it is
        /// asked for. FMOD instead returns ERR_EVENT_NOTFOUND for a parameter name that the event
        /// or system does not define.
        /// </summary>
        internal bool Find(string name, out PARAMETER_DESCRIPTION description)
        {
            description = default;
            if (string.IsNullOrEmpty(name)) return false;
            if (!m_ByName.TryGetValue(name, out description))
            {
                description = new PARAMETER_DESCRIPTION
                {
                    name = name,
                    id = new PARAMETER_ID { data1 = ++s_NextId, data2 = (uint)StringComparer.OrdinalIgnoreCase.GetHashCode(name) }
                };
                m_ByName[name] = description;
                m_Ids.Add(description.id.data1);
            }
            return true;
        }

        internal bool Has(PARAMETER_ID id) => m_Ids.Contains(id.data1);
    }

    internal sealed class EventModel
    {
        internal readonly ParameterTable Parameters = new ParameterTable();
    }

    internal sealed class InstanceState
    {
        internal readonly EventModel Model;
        internal bool Released;
        internal PLAYBACK_STATE Playback = PLAYBACK_STATE.STOPPED;
        internal readonly Dictionary<uint, float> Values = new Dictionary<uint, float>();
        internal ATTRIBUTES_3D Attributes;
        internal InstanceState(EventModel model) { Model = model; }
    }

    internal sealed class BusModel
    {
        internal float Volume = 1f;
        internal bool Mute;
    }

    // What the loaded banks hold. Looked-up objects live as long as the process, as loaded banks do (the game
    // keeps bus handles and parameter ids in statics); Reset puts the mixer, global parameters and listeners
    // back to their start.
    internal static class Banks
    {
        internal const int MaxListeners = 8;
        static readonly Dictionary<string, EventModel> s_Events = new Dictionary<string, EventModel>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, BusModel> s_Buses = new Dictionary<string, BusModel>(StringComparer.OrdinalIgnoreCase);
        internal static readonly ParameterTable GlobalParameters = new ParameterTable();
        internal static readonly Dictionary<uint, float> GlobalValues = new Dictionary<uint, float>();
        internal static readonly ATTRIBUTES_3D[] Listeners = new ATTRIBUTES_3D[MaxListeners];

        internal static EventModel FindEvent(string path)
        {
            if (path == null) return null;
            if (path.StartsWith("{") && Guid.TryParse(path, out Guid guid)) return FindEvent(guid);
            if (!path.StartsWith("event:/", StringComparison.OrdinalIgnoreCase) || path.Length <= "event:/".Length) return null;
            return Model(s_Events, path, () => new EventModel());
        }

        internal static EventModel FindEvent(Guid guid)
        {
            if (guid == Guid.Empty) return null;
            string key = guid.ToString("B");
            return Model(s_Events, key, () => new EventModel());
        }

        internal static BusModel FindBus(string path)
        {
            if (path == null || !path.StartsWith("bus:/", StringComparison.OrdinalIgnoreCase)) return null;
            return Model(s_Buses, path.TrimEnd('/'), () => new BusModel());
        }

        static T Model<T>(Dictionary<string, T> models, string key, Func<T> create)
        {
            if (!models.TryGetValue(key, out T model)) models[key] = model = create();
            return model;
        }

        internal static void Reset()
        {
            foreach (BusModel bus in s_Buses.Values)
            {
                bus.Volume = 1f;
                bus.Mute = false;
            }
            GlobalValues.Clear();
            Array.Clear(Listeners, 0, Listeners.Length);
        }
    }

    public struct System
    {
        internal bool m_Valid;

        public RESULT getParameterDescriptionByName(string name, out PARAMETER_DESCRIPTION parameter)
        {
            parameter = default;
            if (!m_Valid) return RESULT.ERR_INVALID_HANDLE;
            return Banks.GlobalParameters.Find(name, out parameter) ? RESULT.OK : RESULT.ERR_EVENT_NOTFOUND;
        }

        public RESULT setParameterByID(PARAMETER_ID id, float value, bool ignoreseekspeed = false)
        {
            if (!m_Valid) return RESULT.ERR_INVALID_HANDLE;
            if (!Banks.GlobalParameters.Has(id)) return RESULT.ERR_INVALID_PARAM;
            Banks.GlobalValues[id.data1] = value;
            return RESULT.OK;
        }

        public RESULT getParameterByID(PARAMETER_ID id, out float value)
        {
            value = 0f;
            if (!m_Valid) return RESULT.ERR_INVALID_HANDLE;
            if (!Banks.GlobalParameters.Has(id)) return RESULT.ERR_INVALID_PARAM;
            Banks.GlobalValues.TryGetValue(id.data1, out value);
            return RESULT.OK;
        }

        public RESULT getParameterByName(string name, out float value)
        {
            value = 0f;
            RESULT result = getParameterDescriptionByName(name, out PARAMETER_DESCRIPTION description);
            return result != RESULT.OK ? result : getParameterByID(description.id, out value);
        }

        public RESULT setListenerAttributes(int listener, ATTRIBUTES_3D attributes)
        {
            if (!m_Valid) return RESULT.ERR_INVALID_HANDLE;
            if (listener < 0 || listener >= Banks.MaxListeners) return RESULT.ERR_INVALID_PARAM;
            Banks.Listeners[listener] = attributes;
            return RESULT.OK;
        }

        public RESULT getListenerAttributes(int listener, out ATTRIBUTES_3D attributes)
        {
            attributes = default;
            if (!m_Valid) return RESULT.ERR_INVALID_HANDLE;
            if (listener < 0 || listener >= Banks.MaxListeners) return RESULT.ERR_INVALID_PARAM;
            attributes = Banks.Listeners[listener];
            return RESULT.OK;
        }
    }

    public struct EventDescription
    {
        internal EventModel m_Model;

        public bool isValid() => m_Model != null;

        public RESULT getParameterDescriptionByName(string name, out PARAMETER_DESCRIPTION parameter)
        {
            parameter = default;
            if (m_Model == null) return RESULT.ERR_INVALID_HANDLE;
            return m_Model.Parameters.Find(name, out parameter) ? RESULT.OK : RESULT.ERR_EVENT_NOTFOUND;
        }

        internal EventInstance CreateInstance() => new EventInstance { m_State = new InstanceState(m_Model) };
    }

    // A handle on one playing (or stoppable) instance of an event. A started instance plays until it is
    // stopped or released; a released handle is no longer valid.
    public struct EventInstance
    {
        internal InstanceState m_State;

        InstanceState Live => m_State != null && !m_State.Released ? m_State : null;

        public bool isValid() => Live != null;

        public RESULT getDescription(out EventDescription description)
        {
            description = new EventDescription { m_Model = Live?.Model };
            return Live == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        /// <summary>
        /// In this stub the state becomes PLAYING at once. FMOD reports STARTING until its next
        /// update has started the instance.
        /// </summary>
        public RESULT start() => Change(s => s.Playback = PLAYBACK_STATE.PLAYING);

        /// <summary>
        /// The mode is ignored and the state is STOPPED at once. In FMOD, ALLOWFADEOUT reports
        /// STOPPING while the fade-out runs, and only IMMEDIATE ends playback straight away.
        /// </summary>
        public RESULT stop(STOP_MODE mode) => Change(s => s.Playback = PLAYBACK_STATE.STOPPED);

        /// <summary>
        /// In this stub, release stops the instance and makes its handle invalid at once. FMOD lets
        /// a released instance play on until it stops by itself, and its handle stays valid until
        /// then.
        /// </summary>
        public RESULT release() => Change(s =>
        {
            s.Playback = PLAYBACK_STATE.STOPPED;
            s.Released = true;
        });

        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            state = Live?.Playback ?? PLAYBACK_STATE.STOPPED;
            return Live == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT set3DAttributes(ATTRIBUTES_3D attributes) => Change(s => s.Attributes = attributes);

        public RESULT setParameterByID(PARAMETER_ID id, float value, bool ignoreseekspeed = false)
        {
            InstanceState s = Live;
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            if (!s.Model.Parameters.Has(id)) return RESULT.ERR_INVALID_PARAM;
            s.Values[id.data1] = value;
            return RESULT.OK;
        }

        public RESULT getParameterByID(PARAMETER_ID id, out float value)
        {
            value = 0f;
            InstanceState s = Live;
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            if (!s.Model.Parameters.Has(id)) return RESULT.ERR_INVALID_PARAM;
            s.Values.TryGetValue(id.data1, out value);
            return RESULT.OK;
        }

        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            if (Live == null) return RESULT.ERR_INVALID_HANDLE;
            return Live.Model.Parameters.Find(name, out PARAMETER_DESCRIPTION p) ? setParameterByID(p.id, value) : RESULT.ERR_EVENT_NOTFOUND;
        }

        public RESULT getParameterByName(string name, out float value)
        {
            value = 0f;
            if (Live == null) return RESULT.ERR_INVALID_HANDLE;
            return Live.Model.Parameters.Find(name, out PARAMETER_DESCRIPTION p) ? getParameterByID(p.id, out value) : RESULT.ERR_EVENT_NOTFOUND;
        }

        RESULT Change(Action<InstanceState> change)
        {
            InstanceState s = Live;
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            change(s);
            return RESULT.OK;
        }
    }

    public struct Bus
    {
        internal BusModel m_Model;

        public RESULT setVolume(float volume)
        {
            if (m_Model == null) return RESULT.ERR_INVALID_HANDLE;
            m_Model.Volume = volume;
            return RESULT.OK;
        }

        public RESULT getVolume(out float volume)
        {
            volume = m_Model?.Volume ?? 0f;
            return m_Model == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT setMute(bool mute)
        {
            if (m_Model == null) return RESULT.ERR_INVALID_HANDLE;
            m_Model.Mute = mute;
            return RESULT.OK;
        }

        public RESULT getMute(out bool mute)
        {
            mute = m_Model?.Mute ?? false;
            return m_Model == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }
    }
}
