// Stand-in for UnityEngine.EventSystems.EventSystem: the current event system and its selected object.
// Pointer, move and submit events come from the host through UnityEngine.Headless.UserInterface.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        // Enabled event systems; the first is the current one.
        static readonly List<EventSystem> s_Systems = new List<EventSystem>();

        [SerializeField] GameObject m_FirstSelected;
        [NonSerialized] GameObject m_CurrentSelected;
        [NonSerialized] bool m_SelectionGuard;

        public static EventSystem current => s_Systems.Count > 0 ? s_Systems[0] : null;

        public GameObject firstSelectedGameObject
        {
            get => m_FirstSelected;
            set => m_FirstSelected = value;
        }

        public GameObject currentSelectedGameObject => m_CurrentSelected;

        public bool alreadySelecting => m_SelectionGuard;

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        // Deselects the old object and selects the new one, each told through its handlers.
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError($"Cannot select {selected}: the event system is already selecting an object.");
                return;
            }
            m_SelectionGuard = true;
            try
            {
                if (selected == m_CurrentSelected) return;
                ExecuteEvents.Execute<IDeselectHandler>(m_CurrentSelected, h => h.OnDeselect(pointer));
                m_CurrentSelected = selected;
                ExecuteEvents.Execute<ISelectHandler>(m_CurrentSelected, h => h.OnSelect(pointer));
            }
            finally
            {
                m_SelectionGuard = false;
            }
        }

        // Whether the headless pointer rests on an object that is shown.
        public bool IsPointerOverGameObject()
        {
            GameObject over = Headless.UserInterface.PointerOver;
            return over != null && over.activeInHierarchy;
        }

        void OnEnable()
        {
            if (!s_Systems.Contains(this)) s_Systems.Add(this);
        }

        void OnDisable() => s_Systems.Remove(this);

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init() => Headless.Player.Resetting += s_Systems.Clear;
    }

    // Calls an event on the handlers of an object, as the event system does.
    internal static class ExecuteEvents
    {
        // Every handler of that kind on the object whose component is active and enabled; true if there was one.
        internal static bool Execute<T>(GameObject target, Action<T> handle) where T : class, IEventSystemHandler
        {
            if (target == null) return false;
            List<T> handlers = Handlers<T>(target);
            foreach (T h in handlers)
            {
                try { handle(h); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return handlers.Count > 0;
        }

        // The object itself or its nearest parent that handles the event.
        internal static GameObject GetEventHandler<T>(GameObject root) where T : class, IEventSystemHandler
        {
            for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
                if (Handlers<T>(t.gameObject).Count > 0) return t.gameObject;
            return null;
        }

        internal static GameObject ExecuteHierarchy<T>(GameObject root, Action<T> handle) where T : class, IEventSystemHandler
        {
            GameObject target = GetEventHandler<T>(root);
            Execute(target, handle);
            return target;
        }

        static List<T> Handlers<T>(GameObject go) where T : class
        {
            List<T> list = new List<T>();
            if (!go.activeInHierarchy) return list;
            foreach (Component c in go.GetComponents<Component>())
                if (c is T h && (!(c is Behaviour b) || b.isActiveAndEnabled)) list.Add(h);
            return list;
        }
    }
}
