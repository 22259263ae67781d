// The start: does the Unity player's part for this game. It registers the build's scenes and Resources assets,
// loads the first scene, runs frames and reads typed commands from standard input, one a line.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.Headless;

namespace Host
{
    public static class Program
    {
        // After the last command the game runs on until it quits, at most this long.
        const float DrainSeconds = 3f;

        public static int Main(string[] args)
        {
            Content.Register();
            Player.LoadFirstScene(Content.FirstScene);

            string line;
            // The quit flag is checked before each read, so once "quit" takes effect no further
            // lines are read. The loop also ends when input runs out.
            while (!Player.QuitRequested && (line = Console.In.ReadLine()) != null)
                Run(line.Trim(), Console.Out);
            // If input ran out without a quit, frames run until the game quits or 3 seconds pass.
            if (!Player.QuitRequested)
                Player.RunUntil(() => Player.QuitRequested, DrainSeconds);
            return 0;
        }

        // One typed command; what it shows goes to output.
        public static void Run(string command, TextWriter output)
        {
            // A null separator splits on any whitespace, and empty entries are dropped, so
            // repeated spaces count as one.
            string[] parts = command.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines starting with "#" are ignored.
            if (parts.Length == 0 || parts[0].StartsWith("#")) return;
            string arg = parts.Length > 1 ? parts[1] : null;
            switch (parts[0].ToLowerInvariant())
            {
                case "wait":
                    // The default is 1 second. The invariant culture makes "0.5" parse in any
                    // locale; a value that is not a number throws.
                    Player.RunSeconds(arg != null ? float.Parse(arg, CultureInfo.InvariantCulture) : 1f);
                    break;
                case "click":
                    // The button name is the whole rest of the line, so it may contain spaces.
                    if (!UserInterface.Click(command.Substring(command.IndexOf(' ') + 1).Trim()))
                        output.WriteLine($"No active button named '{arg}'.");
                    Player.Frame();
                    break;
                case "set":
                    // Splitting into at most 3 parts keeps any spaces inside the value; a missing
                    // value becomes "".
                    string[] nameValue = command.Split((char[])null, 3, StringSplitOptions.RemoveEmptyEntries);
                    string value = nameValue.Length > 2 ? nameValue[2].Trim() : "";
                    if (!UserInterface.Set(arg, value))
                        output.WriteLine($"No shown slider or dropdown named '{arg}' takes '{value}'.");
                    Player.Frame();
                    break;
                case "key":
                    // Case is ignored. With a third word, "down" holds the key and any other word
                    // releases it.
                    if (!Enum.TryParse(arg, true, out KeyCode key)) output.WriteLine($"Unknown key '{arg}'.");
                    else if (parts.Length > 2) Devices.SetKey(key, parts[2].Equals("down", StringComparison.OrdinalIgnoreCase));
                    else Devices.PressKey(key);
                    Player.RunFrames(2);
                    break;
                case "action":
                    if (int.TryParse(arg, out int id))
                    {
                        if (parts.Length > 2) Devices.SetAxis(id, float.Parse(parts[2], CultureInfo.InvariantCulture));
                        else Devices.PressButton(id);
                    }
                    else output.WriteLine($"Unknown action '{arg}'.");
                    Player.RunFrames(2);
                    break;
                case "load":
                    if (arg == null) output.WriteLine("Dev scenes: " + string.Join(", ", DevScenes.Names));
                    else if (!DevScenes.Load(arg)) output.WriteLine($"No dev scene named '{arg}'. Dev scenes: {string.Join(", ", DevScenes.Names)}.");
                    break;
                case "screen":
                    foreach (string shown in UserInterface.Lines()) output.WriteLine(shown);
                    break;
                case "quit":
                    Application.Quit();
                    break;
                default:
                    output.WriteLine($"Unknown command '{parts[0]}'. Commands: wait SECONDS, click NAME, set NAME VALUE, key KEYCODE [down|up], action ID [VALUE], load [SCENE], screen, quit.");
                    break;
            }
        }
    }
}
