// The host's hand on the UI (the part of Unity's input module): pointer clicks, selection, moves and submits
// sent through the current event system, and the list of what the screen shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.Headless
{
    public static class UserInterface
    {
        // The object under the pointer.
        internal static GameObject PointerOver;

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init() => Player.Resetting += () => PointerOver = null;

        // Moves the pointer onto the object (null: onto nothing): the objects it leaves get exit handlers and the
        // ones it enters get enter handlers, from the object up to the parent they share.
        public static void Hover(GameObject target)
        {
            GameObject old = PointerOver;
            if (old == target) return;
            PointerEventData data = new PointerEventData(EventSystem.current);
            Transform common = CommonParent(old, target);
            for (Transform t = old != null ? old.transform : null; t != null && t != common; t = t.parent)
                ExecuteEvents.Execute<IPointerExitHandler>(t.gameObject, h => h.OnPointerExit(data));
            PointerOver = target;
            for (Transform t = target != null ? target.transform : null; t != null && t != common; t = t.parent)
                ExecuteEvents.Execute<IPointerEnterHandler>(t.gameObject, h => h.OnPointerEnter(data));
        }

        static Transform CommonParent(GameObject a, GameObject b)
        {
            if (a == null || b == null) return null;
            for (Transform t = a.transform; t != null; t = t.parent)
                if (b.transform.IsChildOf(t)) return t;
            return null;
        }

        // A left click on the object: the pointer enters it, presses (a pressed control takes the selection),
        // releases and clicks. True when a click handler took the click (a control only while interactable).
        public static bool Click(GameObject target)
        {
            if (!IsShown(target)) return false;
            Hover(target);
            EventSystem system = EventSystem.current;
            PointerEventData data = new PointerEventData(system);
            if (system != null && ExecuteEvents.GetEventHandler<ISelectHandler>(target) != system.currentSelectedGameObject)
                system.SetSelectedGameObject(null, data);
            GameObject pressed = ExecuteEvents.ExecuteHierarchy<IPointerDownHandler>(target, h => h.OnPointerDown(data));
            GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            if (pressed == null) pressed = clickHandler;
            ExecuteEvents.Execute<IPointerUpHandler>(pressed, h => h.OnPointerUp(data));
            // Whether the control takes the click is read before it: a click may disable the control it was on.
            Selectable control = clickHandler != null ? clickHandler.GetComponent<Selectable>() : null;
            bool taken = control == null || control.IsInteractable();
            return pressed == clickHandler && ExecuteEvents.Execute<IPointerClickHandler>(clickHandler, h => h.OnPointerClick(data)) && taken;
        }

        // Clicks the shown control of that name or else of that label, else the first active object of that name.
        public static bool Click(string name) => Click(Find(name));

        public static GameObject Find(string name)
        {
            foreach (Selectable s in Shown<Selectable>())
                if (s.name == name) return s.gameObject;
            foreach (Selectable s in Shown<Selectable>())
            {
                Graphic label = Label(s.gameObject);
                if (label != null && TextOf(label) == name) return s.gameObject;
            }
            return GameObject.Find(name);
        }

        // A drag of the shown slider of that name to the number, or a pick of the shown dropdown's entry (its label,
        // or its index), as the control's own change does it. False when no shown control of that name takes it.
        public static bool Set(string name, string value)
        {
            foreach (Selectable s in Shown<Selectable>())
            {
                if (s.name != name || !s.IsInteractable()) continue;
                if (s is Slider slider && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float number))
                {
                    slider.value = number;
                    return true;
                }
                if (s is TMP_Dropdown dropdown)
                {
                    int index = dropdown.options.FindIndex(option => option.text == value);
                    if (index < 0 && (!int.TryParse(value, out index) || index < 0 || index >= dropdown.options.Count)) return false;
                    dropdown.value = index;
                    return true;
                }
            }
            return false;
        }

        // Selects the object in the current event system (null: nothing).
        public static void Select(GameObject target)
        {
            EventSystem system = EventSystem.current ?? throw new InvalidOperationException("No event system is enabled.");
            system.SetSelectedGameObject(target);
        }

        // A move (arrow keys, stick) sent to the selected object; false when nothing is selected.
        public static bool Move(MoveDirection direction)
        {
            EventSystem system = EventSystem.current;
            if (system == null) return false;
            AxisEventData data = new AxisEventData(system) { moveDir = direction };
            return ExecuteEvents.Execute<IMoveHandler>(system.currentSelectedGameObject, h => h.OnMove(data));
        }

        // Submit (Return, the gamepad's confirm button) sent to the selected object.
        public static bool Submit()
        {
            EventSystem system = EventSystem.current;
            if (system == null) return false;
            BaseEventData data = new BaseEventData(system);
            return ExecuteEvents.Execute<ISubmitHandler>(system.currentSelectedGameObject, h => h.OnSubmit(data));
        }

        // What the screen shows, top of the hierarchy first: a line per shown text ("name: text") and per control
        // ("[name] label", with its state). Objects under a disabled canvas are hidden.
        public static List<string> Lines()
        {
            List<string> lines = new List<string>();
            foreach (SceneData scene in SceneRegistry.LoadedScenes.ToArray())
                if (scene.isLive)
                    foreach (GameObject root in scene.roots.ToArray())
                        AddLines(root, lines, null);
            return lines;
        }

        static void AddLines(GameObject go, List<string> lines, HashSet<Component> labels)
        {
            if (!go.activeSelf) return;
            Canvas canvas = go.GetComponent<Canvas>();
            if (canvas != null && !canvas.enabled) return;
            foreach (Component c in go.GetComponents<Component>())
            {
                if (c is Selectable control && control.isActiveAndEnabled)
                {
                    Graphic label = Label(go);
                    if (label != null) (labels ??= new HashSet<Component>()).Add(label);
                    lines.Add($"[{go.name}] {(label != null ? TextOf(label) : "")}{State(control)}");
                }
                else if (c is Graphic text && text.isActiveAndEnabled && text.color.a > 0f && (labels == null || !labels.Contains(text)))
                {
                    string shown = TextOf(text);
                    if (!string.IsNullOrEmpty(shown)) lines.Add($"{go.name}: {shown}");
                }
            }
            foreach (Transform child in go.transform)
                AddLines(child.gameObject, lines, labels);
        }

        // The first shown text on the control or under it.
        static Graphic Label(GameObject go)
        {
            foreach (Graphic g in go.GetComponentsInChildren<Graphic>())
                if (g.isActiveAndEnabled && (g is TMP_Text || g is Text)) return g;
            return null;
        }

        static string TextOf(Graphic g)
        {
            string s = g is TMP_Text tmp ? tmp.text ?? "" : g is Text text ? text.text : null;
            if (s == null) return null;
            if (g is TMP_Text t && t.maxVisibleCharacters < s.Length) s = s.Substring(0, Math.Max(0, t.maxVisibleCharacters));
            return s.Replace("\r", "").Replace("\n", " | ");
        }

        static string State(Selectable control)
        {
            string state = control switch
            {
                Toggle t => t.isOn ? " (on)" : " (off)",
                Slider s => $" = {s.value:0.###}",
                TMP_Dropdown d => d.value < d.options.Count ? $" = {d.options[d.value].text}" : "",
                _ => ""
            };
            if (!control.IsInteractable()) state += " (disabled)";
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == control.gameObject) state += " (selected)";
            return state;
        }

        static IEnumerable<T> Shown<T>() where T : Behaviour
        {
            foreach (T c in Lifecycle.Live<T>())
                if (c.isActiveAndEnabled && IsShown(c.gameObject)) yield return c;
        }

        // Active, and under no disabled canvas (a canvas draws and takes the pointer only while enabled).
        static bool IsShown(GameObject go)
        {
            if (go == null || !go.activeInHierarchy) return false;
            foreach (Canvas canvas in go.GetComponentsInParent<Canvas>())
                if (!canvas.enabled) return false;
            return true;
        }
    }
}
