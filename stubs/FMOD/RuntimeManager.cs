// Stand-in for FMOD for Unity's RuntimeManager and RuntimeUtils (with the project's listener calls
// SetListenerLocationAndVelocity): the Studio system, buses, events by path or GUID, one-shots, instances
// attached to transforms (their 3D attributes follow the transform, and its body's velocity, each frame while
// they play), listeners.
using System;
using System.Collections.Generic;
using FMOD;
using FMOD.Studio;
using UnityEngine;
using UnityEngine.Headless;

namespace FMODUnity
{
    public class EventNotFoundException : Exception
    {
        public EventNotFoundException(string path) : base("[FMOD] Event not found: " + path) { }
        public EventNotFoundException(Guid guid) : base("[FMOD] Event not found: " + guid.ToString("B")) { }
    }

    public class BusNotFoundException : Exception
    {
        public BusNotFoundException(string path) : base("[FMOD] Bus not found: " + path) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class EventRefAttribute : PropertyAttribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class ParamRefAttribute : PropertyAttribute { }

    public class RuntimeManager : MonoBehaviour
    {
        struct Attachment
        {
            public EventInstance Instance;
            public Transform Transform;
            public Rigidbody Rigidbody;
        }

        static readonly List<Attachment> s_Attached = new List<Attachment>();

        public static FMOD.Studio.System StudioSystem => new FMOD.Studio.System { m_Valid = true };

        public static Bus GetBus(string path)
        {
            BusModel bus = Banks.FindBus(path);
            if (bus == null) throw new BusNotFoundException(path);
            return new Bus { m_Model = bus };
        }

        public static EventInstance CreateInstance(string path) => GetEventDescription(path).CreateInstance();

        internal static EventDescription GetEventDescription(string path)
        {
            EventModel model = Banks.FindEvent(path);
            if (model == null) throw new EventNotFoundException(path);
            return new EventDescription { m_Model = model };
        }

        static EventInstance CreateInstance(Guid guid)
        {
            EventModel model = Banks.FindEvent(guid);
            if (model == null) throw new EventNotFoundException(guid);
            return new EventDescription { m_Model = model }.CreateInstance();
        }

        public static void PlayOneShot(string path, Vector3 position = default) => PlayOneShot(CreateInstance(path), position);

        public static void PlayOneShot(Guid guid, Vector3 position = default) => PlayOneShot(CreateInstance(guid), position);

        public static void PlayOneShotAttached(string path, GameObject gameObject) => PlayOneShotAttached(CreateInstance(path), gameObject);

        public static void PlayOneShotAttached(Guid guid, GameObject gameObject) => PlayOneShotAttached(CreateInstance(guid), gameObject);

        static void PlayOneShot(EventInstance instance, Vector3 position)
        {
            instance.set3DAttributes(RuntimeUtils.To3DAttributes(position));
            instance.start();
            // Because release stops the instance at once in this stub, a one-shot is STOPPED right
            // after it starts. FMOD's one-shots play to their end.
            instance.release();
        }

        static void PlayOneShotAttached(EventInstance instance, GameObject gameObject)
        {
            AttachInstanceToGameObject(instance, gameObject.transform, gameObject.GetComponent<Rigidbody>());
            instance.start();
            // The released handle is already invalid, so the next UpdateAttached drops the
            // attachment. In FMOD, an attached one-shot keeps following the object until it has
            // finished playing.
            instance.release();
        }

        public static void AttachInstanceToGameObject(EventInstance instance, Transform transform, Rigidbody rigidBody)
        {
            instance.set3DAttributes(RuntimeUtils.To3DAttributes(transform, rigidBody));
            s_Attached.Add(new Attachment { Instance = instance, Transform = transform, Rigidbody = rigidBody });
        }

        internal static void Detach(EventInstance instance) => s_Attached.RemoveAll(a => a.Instance.m_State == instance.m_State);

        public static void SetListenerLocation(int listenerIndex, GameObject gameObject, Rigidbody rigidBody = null) =>
            StudioSystem.setListenerAttributes(listenerIndex, RuntimeUtils.To3DAttributes(gameObject.transform, rigidBody));

        public static void SetListenerLocationAndVelocity(int listenerIndex, Transform transform, Vector3 velocity) =>
            StudioSystem.setListenerAttributes(listenerIndex, RuntimeUtils.To3DAttributes(transform, velocity));

        public static void SetListenerLocationAndVelocity(int listenerIndex, Vector3 position, Vector3 velocity, Vector3 forward, Vector3 up) =>
            StudioSystem.setListenerAttributes(listenerIndex, new ATTRIBUTES_3D
            {
                position = RuntimeUtils.ToFMODVector(position),
                velocity = RuntimeUtils.ToFMODVector(velocity),
                forward = RuntimeUtils.ToFMODVector(forward),
                up = RuntimeUtils.ToFMODVector(up)
            });

        // Once a frame: attached instances follow their transforms; stopped or released ones, and those whose
        // object is gone, are let go (they keep their last position).
        static void UpdateAttached()
        {
            for (int i = s_Attached.Count - 1; i >= 0; i--)
            {
                Attachment a = s_Attached[i];
                a.Instance.getPlaybackState(out PLAYBACK_STATE state);
                if (!a.Instance.isValid() || state == PLAYBACK_STATE.STOPPED || a.Transform == null)
                    s_Attached.RemoveAt(i);
                else
                    a.Instance.set3DAttributes(RuntimeUtils.To3DAttributes(a.Transform, a.Rigidbody));
            }
        }

#pragma warning disable CA2255 // the stand-in's parts join the player loop when the assembly loads
        [System.Runtime.CompilerServices.ModuleInitializer]
#pragma warning restore CA2255
        internal static void Init()
        {
            Player.AfterUpdate += UpdateAttached;
            Player.Resetting += () =>
            {
                s_Attached.Clear();
                Banks.Reset();
            };
        }
    }

    public static class RuntimeUtils
    {
        internal static VECTOR ToFMODVector(Vector3 v) => new VECTOR { x = v.x, y = v.y, z = v.z };

        internal static ATTRIBUTES_3D To3DAttributes(Vector3 position) => new ATTRIBUTES_3D
        {
            position = ToFMODVector(position),
            forward = ToFMODVector(Vector3.forward),
            up = ToFMODVector(Vector3.up)
        };

        public static ATTRIBUTES_3D To3DAttributes(Transform transform, Rigidbody rigidbody = null) =>
            To3DAttributes(transform, rigidbody != null ? rigidbody.velocity : Vector3.zero);

        internal static ATTRIBUTES_3D To3DAttributes(Transform transform, Vector3 velocity) => new ATTRIBUTES_3D
        {
            position = ToFMODVector(transform.position),
            velocity = ToFMODVector(velocity),
            forward = ToFMODVector(transform.forward),
            up = ToFMODVector(transform.up)
        };

        // The native libraries load in order in a player; there are none to load here.
        public static void EnforceLibraryOrder() { }
    }
}
