// Stand-in for UnityEngine.Input and Cursor: keyboard, mouse and the default Input Manager axes and buttons
// read the state that the host sets through Headless.Devices; the frame's downs and ups change at its start.
using System;
using System.Collections.Generic;
using UnityEngine.Headless;

namespace UnityEngine
{
    public enum CursorLockMode
    {
        None,
        Locked,
        Confined
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; } = CursorLockMode.None;
    }

    public static class Input
    {
        // Lines of scroll per unit of the "Mouse ScrollWheel" axis, as the default Input Manager sets it.
        const float ScrollAxisPerLine = 0.1f;
        internal const string ScrollAxis = "Mouse ScrollWheel";

        internal static readonly InputChannel<KeyCode> Keys = new InputChannel<KeyCode>();
        internal static readonly InputChannel<string> Axes = new InputChannel<string>(0f, StringComparer.Ordinal);
        internal static Vector3 MousePosition;

        // The default Input Manager: the virtual axes and buttons, with the keys that drive them.
        static readonly Dictionary<string, (KeyCode[] positive, KeyCode[] negative)> s_Virtual =
            new Dictionary<string, (KeyCode[], KeyCode[])>
            {
                ["Horizontal"] = (new[] { KeyCode.RightArrow, KeyCode.D }, new[] { KeyCode.LeftArrow, KeyCode.A }),
                ["Vertical"] = (new[] { KeyCode.UpArrow, KeyCode.W }, new[] { KeyCode.DownArrow, KeyCode.S }),
                ["Submit"] = (new[] { KeyCode.Return, KeyCode.KeypadEnter, KeyCode.Space }, Array.Empty<KeyCode>()),
                ["Cancel"] = (new[] { KeyCode.Escape }, Array.Empty<KeyCode>()),
                ["Mouse X"] = (Array.Empty<KeyCode>(), Array.Empty<KeyCode>()),
                ["Mouse Y"] = (Array.Empty<KeyCode>(), Array.Empty<KeyCode>()),
                [ScrollAxis] = (Array.Empty<KeyCode>(), Array.Empty<KeyCode>())
            };

        public static bool GetKey(KeyCode key) => Keys.Held(key);
        public static bool GetKeyDown(KeyCode key) => Keys.Down(key);

        public static bool GetMouseButton(int button) => Keys.Held(MouseKey(button));
        public static bool GetMouseButtonDown(int button) => Keys.Down(MouseKey(button));
        public static bool GetMouseButtonUp(int button) => Keys.Up(MouseKey(button));

        public static Vector3 mousePosition => MousePosition;

        public static Vector2 mouseScrollDelta => new Vector2(0f, Axes.Value(ScrollAxis));

        public static float GetAxis(string axisName)
        {
            var keys = Virtual(axisName, "Axis");
            float value = axisName == ScrollAxis ? Axes.Value(axisName) * ScrollAxisPerLine : Axes.Value(axisName);
            if (keys.positive.Length == 0) return value;
            // Key-driven axes run from -1 to 1; mouse movement is not bounded.
            if (Any(keys.positive, Keys.Held)) value += 1f;
            if (Any(keys.negative, Keys.Held)) value -= 1f;
            return Mathf.Clamp(value, -1f, 1f);
        }

        public static bool GetButtonDown(string buttonName) => Any(Virtual(buttonName, "Button").positive, Keys.Down);

        static (KeyCode[] positive, KeyCode[] negative) Virtual(string name, string kind)
        {
            if (name == null || !s_Virtual.TryGetValue(name, out var keys))
                throw new ArgumentException($"Input {kind} {name} is not setup.");
            return keys;
        }

        static bool Any(KeyCode[] keys, Func<KeyCode, bool> test)
        {
            foreach (KeyCode k in keys)
                if (test(k)) return true;
            return false;
        }

        internal static KeyCode MouseKey(int button)
        {
            if (button < 0 || button > 6) throw new ArgumentException("Invalid mouse button index.");
            return KeyCode.Mouse0 + button;
        }

#pragma warning disable CA2255 // the stand-in's parts join the player loop when the assembly loads
        [System.Runtime.CompilerServices.ModuleInitializer]
#pragma warning restore CA2255
        internal static void Init()
        {
            Player.EarlyUpdate += () =>
            {
                Keys.Advance(Time.unscaledTime);
                Axes.Advance(Time.unscaledTime);
            };
            Player.Resetting += () =>
            {
                Keys.Clear();
                Axes.Clear();
                MousePosition = Vector3.zero;
                Cursor.visible = true;
                Cursor.lockState = CursorLockMode.None;
            };
        }
    }
}

namespace UnityEngine.Headless
{
    // What the host's typed commands and the tests press, move and hold. Each change takes effect at the
    // start of the next frame; presses queue up, one step a frame.
    public static partial class Devices
    {
        // A key press: down in the next frame, up in the one after.
        public static void PressKey(KeyCode key) => Input.Keys.Pulse(key, 1f);

        // Holds a key down (or lets it go) until changed.
        public static void SetKey(KeyCode key, bool down) => Input.Keys.Set(key, down ? 1f : 0f);

        public static void PressMouseButton(int button) => PressKey(Input.MouseKey(button));

        public static void SetMouseButton(int button, bool down) => SetKey(Input.MouseKey(button), down);

        public static void MoveMouse(Vector3 screenPosition) => Input.MousePosition = screenPosition;

        // An Input Manager axis ("Mouse X", "Mouse Y", "Horizontal", ...), held until changed.
        public static void SetInputAxis(string axisName, float value)
        {
            Input.GetAxis(axisName);
            Input.Axes.Set(axisName, value);
        }

        // Turns the mouse wheel by some lines for one frame.
        public static void Scroll(float lines) => Input.Axes.Pulse(Input.ScrollAxis, lines);
    }
}
