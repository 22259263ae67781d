// Stand-in for Rewired's ReInput, Player and input events: player 0 with the keyboard and the mouse. Action
// values are set by the host (Headless.Devices) and sampled at the start of each frame; the delegates that the
// game registers fire once a frame, before the scripts' Update, for the events their action had in the frame.
using System;
using System.Collections.Generic;
using UnityEngine.Headless;

namespace Rewired
{
    public enum ControllerType
    {
        Keyboard,
        Mouse,
        Joystick,
        Custom
    }

    public enum UpdateLoopType
    {
        Update
    }

    public enum InputActionEventType
    {
        ButtonPressed,
        ButtonJustPressed,
        ButtonJustReleased,
        ButtonDoublePressed,
        AxisActiveOrJustInactive
    }

    public class Controller
    {
        internal Controller(string name) { this.name = name; }
        public string name { get; }
    }

    public class ControllerWithAxes : Controller
    {
        internal ControllerWithAxes(string name) : base(name) { }

        // The mouse's axes: 0 horizontal and 1 vertical movement, 2 the wheel.
        public float GetAxis(int index) => index switch
        {
            0 => UnityEngine.Input.GetAxis("Mouse X"),
            1 => UnityEngine.Input.GetAxis("Mouse Y"),
            2 => UnityEngine.Input.mouseScrollDelta.y,
            _ => 0f
        };
    }

    public sealed class Mouse : ControllerWithAxes
    {
        internal Mouse() : base("Mouse") { }

        public bool GetButton(int index) => index >= 0 && index <= 6 && UnityEngine.Input.GetMouseButton(index);
    }

    public class ControllerMap
    {
        internal ControllerMap(Controller controller) { this.controller = controller; }
        public Controller controller { get; }
        // Keyboards and mice have no hardware id.
        public Guid hardwareGuid => Guid.Empty;
    }

    public struct InputActionSourceData
    {
        internal ControllerType m_Type;
        public ControllerType controllerType => m_Type;
    }

    public struct InputActionEventData
    {
        readonly Player m_Player;
        readonly int actionId;

        internal InputActionEventData(Player player, int actionId)
        {
            m_Player = player;
            this.actionId = actionId;
        }

        public bool GetButton() => m_Player.Actions.Held(actionId);
        public bool GetButtonDown() => m_Player.Actions.Down(actionId);
        public bool GetButtonUp() => m_Player.Actions.Up(actionId);
        public bool GetButtonDoublePressDown() => m_Player.Actions.DoublePressed(actionId);
        public float GetAxis() => m_Player.Actions.Value(actionId);

        // The devices now giving the action a value: none while it rests.
        public IList<InputActionSourceData> GetCurrentInputSources()
        {
            var sources = new List<InputActionSourceData>();
            // At most one source is listed here, the controller type stored with the action's
            // latest value, and only while that value is not zero; Rewired lists every controller
            // element that is currently giving the action a value.
            if (GetAxis() != 0f) sources.Add(new InputActionSourceData { m_Type = m_Player.SourceOf(actionId) });
            return sources;
        }
    }

    public sealed class Player
    {
        // Rewired's default double-press speed, seconds.
        const float DoublePressSpeed = 0.3f;

        sealed class Registration
        {
            public Action<InputActionEventData> Callback;
            public InputActionEventType EventType;
            public int ActionId;
            public bool Removed;
        }

        internal readonly InputChannel<int> Actions = new InputChannel<int>(DoublePressSpeed);
        readonly Dictionary<int, ControllerType> m_Sources = new Dictionary<int, ControllerType>();
        readonly List<Registration> m_Registrations = new List<Registration>();

        internal Player()
        {
            // GetAllMaps always returns just these two maps, a keyboard map and a mouse map, even
            // when a value was set with the Joystick source; in Rewired the list holds the maps of
            // every controller assigned to the player, joysticks included.
            controllers = new ControllerHelper(new ControllerMap(new Controller("Keyboard")), new ControllerMap(ReInput.controllers.Mouse));
        }

        public ControllerHelper controllers { get; }

        public bool GetButton(int actionId) => Actions.Held(actionId);

        public void AddInputEventDelegate(Action<InputActionEventData> callback, UpdateLoopType updateLoop, InputActionEventType eventType, int actionId)
        {
            if (callback == null) throw new ArgumentNullException(nameof(callback));
            lock (m_Registrations)
                m_Registrations.Add(new Registration { Callback = callback, EventType = eventType, ActionId = actionId });
        }

        // Removes every registration of the callback (the game may do so from a finalizer, off the main thread).
        public void RemoveInputEventDelegate(Action<InputActionEventData> callback)
        {
            lock (m_Registrations)
            {
                foreach (Registration r in m_Registrations)
                    if (r.Callback == callback) r.Removed = true;
                m_Registrations.RemoveAll(r => r.Removed);
            }
        }

        internal void SetAction(int actionId, float value, ControllerType source, bool pulse)
        {
            m_Sources[actionId] = source;
            if (pulse) Actions.Pulse(actionId, value);
            else Actions.Set(actionId, value);
        }

        internal void Reset()
        {
            Actions.Clear();
            m_Sources.Clear();
            lock (m_Registrations) m_Registrations.Clear();
        }

        internal ControllerType SourceOf(int actionId) => m_Sources.TryGetValue(actionId, out ControllerType t) ? t : ControllerType.Keyboard;

        // The Update loop's events, in the order the delegates were added; delegates added while firing wait
        // for the next frame, removed ones do not fire.
        internal void FireEvents()
        {
            Registration[] registrations;
            lock (m_Registrations) registrations = m_Registrations.ToArray();
            foreach (Registration r in registrations)
            {
                if (r.Removed || !Happened(r.EventType, r.ActionId)) continue;
                r.Callback(new InputActionEventData(this, r.ActionId));
            }
        }

        bool Happened(InputActionEventType type, int actionId) => type switch
        {
            InputActionEventType.ButtonPressed => Actions.Held(actionId),
            InputActionEventType.ButtonJustPressed => Actions.Down(actionId),
            InputActionEventType.ButtonJustReleased => Actions.Up(actionId),
            InputActionEventType.ButtonDoublePressed => Actions.DoublePressed(actionId),
            InputActionEventType.AxisActiveOrJustInactive => Actions.Held(actionId) || Actions.Changed(actionId),
            _ => false
        };

        public sealed class ControllerHelper
        {
            internal ControllerHelper(params ControllerMap[] maps) { this.maps = new MapHelper(maps); }

            public MapHelper maps { get; }

            public sealed class MapHelper
            {
                readonly ControllerMap[] m_Maps;
                internal MapHelper(ControllerMap[] maps) { m_Maps = maps; }

                public void GetAllMaps(List<ControllerMap> results)
                {
                    if (results == null) throw new ArgumentNullException(nameof(results));
                    results.Clear();
                    results.AddRange(m_Maps);
                }
            }
        }
    }

    public static class ReInput
    {
        static PlayerHelper s_Players;

        public static PlayerHelper players => s_Players ??= new PlayerHelper();

        public static ControllerHelper controllers { get; } = new ControllerHelper();

        public sealed class PlayerHelper
        {
            /// <summary>
            /// Only player 0 exists in this stub, while Rewired creates as many players as its
            /// input manager defines.
            /// </summary>
            readonly Player[] m_Players = { new Player() };

            public IList<Player> Players => Array.AsReadOnly(m_Players);

            public Player GetPlayer(int playerId)
            {
                if (playerId < 0 || playerId >= m_Players.Length)
                    throw new ArgumentOutOfRangeException(nameof(playerId), $"Invalid Player id {playerId}.");
                return m_Players[playerId];
            }
        }

        public sealed class ControllerHelper
        {
            public Mouse Mouse { get; } = new Mouse();
        }

#pragma warning disable CA2255 // the stand-in's parts join the player loop when the assembly loads
        [System.Runtime.CompilerServices.ModuleInitializer]
#pragma warning restore CA2255
        internal static void Init()
        {
            UnityEngine.Headless.Player.EarlyUpdate += () =>
            {
                foreach (Player p in players.Players) p.Actions.Advance(UnityEngine.Time.unscaledTime);
            };
            UnityEngine.Headless.Player.PreUpdate += () =>
            {
                foreach (Player p in players.Players) p.FireEvents();
            };
            // The game keeps the player it fetched (RewiredUtils): the same player starts over with no state.
            UnityEngine.Headless.Player.Resetting += () =>
            {
                foreach (Player p in players.Players) p.Reset();
            };
        }
    }
}
