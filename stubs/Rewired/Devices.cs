// Stand-in for the devices behind Rewired's player 0: what the host's `action ID [VALUE]` command and the
// tests do to an action (ids as in the game's RewiredMapping).
using Rewired;

namespace UnityEngine.Headless
{
    public static partial class Devices
    {
        // A button press: the action is down in the next frame and up in the one after.
        public static void PressButton(int actionId, ControllerType source = ControllerType.Keyboard) =>
            ReInput.players.GetPlayer(0).SetAction(actionId, 1f, source, true);

        // Holds a button down (or lets it go) until changed.
        public static void SetButton(int actionId, bool down, ControllerType source = ControllerType.Keyboard) =>
            ReInput.players.GetPlayer(0).SetAction(actionId, down ? 1f : 0f, source, false);

        // Holds an axis at a value (-1..1) until changed.
        public static void SetAxis(int actionId, float value, ControllerType source = ControllerType.Joystick) =>
            ReInput.players.GetPlayer(0).SetAction(actionId, Mathf.Clamp(value, -1f, 1f), source, false);
    }
}
