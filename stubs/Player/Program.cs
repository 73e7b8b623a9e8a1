// Stand-in for the Unity player: builds the scene, runs Unity's frame loop at the target frame rate
// and reads typed commands on standard input, delivered as Unity delivers input between frames.
//
//   dotnet run --project stubs/Player [-- --product "<product name>"] [--platform Android]
//                                     [--scene retargeting]  (part 003's tools; default: the app)
//
// Commands: screen | click <name or text> | hold <name or text> <frames> |
//           set <name or text> <value> | choose <name or text> <item> | key <KeyCode> |
//           wait <frames> | quit
// An element is named by its name, its text ("quoted" when it has spaces) or .its-class.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UIElements;

namespace CytaZo.Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string sceneName = "app";
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--product") PlayerLoopHost.ProductName = args[i + 1];
                else if (args[i] == "--platform") PlayerLoopHost.Platform = Enum.Parse<RuntimePlatform>(args[i + 1]);
                else if (args[i] == "--scene") sceneName = args[i + 1];
            }

            PlayerLoopHost.Install();
            var scene = new Scene();
            if (sceneName == "retargeting") new RetargetingScene().Load(); // no UI: the app scene stays unloaded
            else if (sceneName == "app") scene.Load();
            else throw new ArgumentException("unknown scene " + sceneName);

            var commands = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) commands.Add(line);
                commands.CompleteAdding();
            }) { IsBackground = true }.Start();

            var waitFrames = 0;
            while (true)
            {
                PlayerLoopHost.RunFrames(1);
                if (waitFrames > 0 && --waitFrames > 0) continue;
                if (!commands.TryTake(out var command))
                {
                    if (commands.IsCompleted) break;
                    continue;
                }

                Console.WriteLine("> " + command);
                var words = command.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                if (words[0] == "quit") break;
                try
                {
                    waitFrames = Run(scene, words[0], words.Length > 1 ? words[1] : "");
                }
                catch (Exception e)
                {
                    Console.WriteLine("! " + e.Message);
                }
            }

            PlayerLoopHost.Shutdown();
            return 0;
        }

        /// <summary>
        /// Runs one command; returns the number of frames to run before the next one.
        /// </summary>
        private static int Run(Scene scene, string verb, string rest)
        {
            switch (verb)
            {
                case "screen":
                    Console.Write(ScreenText.Print(scene.Roots));
                    return 0;
                case "click":
                    if (!PlayerLoopHost.Click(Element(scene, rest))) Console.WriteLine("! not clickable: " + rest);
                    return 0;
                case "hold":
                    var held = Element(scene, FirstWord(rest, out var frames));
                    if (!PlayerLoopHost.Hold(held, int.Parse(frames))) Console.WriteLine("! not clickable: " + rest);
                    return 0;
                case "set":
                    Set(ScreenText.Field(scene.Roots, FirstWord(rest, out var value).Trim('"'))
                        ?? throw new ArgumentException("no field is named " + rest), value);
                    return 0;
                case "choose":
                    var dropdown = ScreenText.Dropdown(scene.Roots, FirstWord(rest, out var item).Trim('"'))
                        ?? throw new ArgumentException("no dropdown is named " + rest);
                    dropdown.value = dropdown.choices.First(c => c == item);
                    return 0;
                case "key":
                    PlayerLoopHost.PressKey(Enum.Parse<KeyCode>(rest));
                    return 1;
                case "wait":
                    return int.Parse(rest);
                default:
                    throw new ArgumentException("unknown command " + verb);
            }
        }

        /// <summary>
        /// Splits off the element: a quoted "name or text", else the first word.
        /// </summary>
        private static string FirstWord(string text, out string rest)
        {
            var quoted = text.StartsWith("\"");
            var end = quoted ? text.IndexOf('"', 1) : text.IndexOf(' ');
            if (end < 0) end = text.Length;
            rest = end + 1 < text.Length ? text.Substring(end + 1).Trim() : "";
            return quoted ? text.Substring(1, end - 1) : text.Substring(0, end);
        }

        private static VisualElement Element(Scene scene, string nameOrText) =>
            ScreenText.Find(scene.Roots, nameOrText.Trim('"')) ?? throw new ArgumentException("nothing shown is named " + nameOrText);

        private static void Set(VisualElement element, string value)
        {
            switch (element)
            {
                case INotifyValueChanged<bool> b: b.value = bool.Parse(value); break;
                case INotifyValueChanged<float> f: f.value = float.Parse(value, CultureInfo.InvariantCulture); break;
                case INotifyValueChanged<int> i: i.value = int.Parse(value); break;
                case INotifyValueChanged<string> s: s.value = value; break;
                default: throw new ArgumentException("not a field");
            }
        }
    }
}
