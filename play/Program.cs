// The start: does Unity's part. It registers a method per scene that creates the scene's objects from the game's
// own classes (see Scenes), loads the splash scene, runs the frame loop at a fixed 60 frames a second and reads
// typed commands on standard input: a Rewired action name presses it for one frame, `hold ACTION N` holds it for
// N frames, `key KEY...` presses keys by their KeyCode names together for one frame (Unity's legacy Input),
// `type TEXT` types a line of text into the focused input field, `wait N` runs N frames, `quit` ends (a press or hold
// is followed by one frame with the action or keys let go). After each command it prints one state line, and on a line
// of its own each line that a character begins to say (State.Said).
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

namespace LuckyTower.Play
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var commands = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null) commands.Add(line);
                commands.Add("quit");
            }) { IsBackground = true };
            reader.Start();   // early, so that piped commands are read by the time the loop takes its first (in its second frame)

            ShippedData.Seed();
            Scenes.Demo = Array.IndexOf(args, "--demo") >= 0;
            Scenes.RegisterAll();
            Scenes.Start();

            var clock = Stopwatch.StartNew();
            long frame = 0;
            int busyFrames = 0;
            string pendingCommand = null;
            while (!EngineLoop.QuitRequested)
            {
                if (busyFrames == 1) Commands.ReleaseHeld();
                if (busyFrames == 0 && frame > 0)
                {
                    if (pendingCommand != null) { Console.WriteLine(State.Line()); pendingCommand = null; }
                    if (commands.TryTake(out string line))
                    {
                        busyFrames = Commands.Apply(line);
                        pendingCommand = line;
                        if (busyFrames < 0) break;
                    }
                }
                EngineLoop.Step();
                foreach (string said in State.Said()) Console.WriteLine(said);
                if (busyFrames > 0) busyFrames--;
                frame++;
                long due = frame * 1000 / EngineLoop.FramesPerSecond;
                long sleep = due - clock.ElapsedMilliseconds;
                if (sleep > 0) Thread.Sleep((int)sleep);
            }
            Console.WriteLine(State.Line());
            return 0;
        }
    }

    /// <summary>The typed commands.</summary>
    public static class Commands
    {
        static int s_held = -1;

        /// <summary>Releases the action that `hold` held, once its frames have run.</summary>
        public static void ReleaseHeld()
        {
            if (s_held >= 0) Rewired.ReInput.players.GetPlayer(0).Release(s_held);
            s_held = -1;
        }

        /// <summary>Runs one typed line to its end as the program's loop does, without pacing (for tests).</summary>
        public static void Run(string line)
        {
            for (int frames = Apply(line); frames > 0; frames--)
            {
                if (frames == 1) ReleaseHeld();
                EngineLoop.Step();
            }
        }

        /// <summary>Applies one typed line; answers how many frames it takes (-1: quit). A press or hold ends with one
        /// frame with the action let go, so that the next command's press is a new press (GetButtonDown).</summary>
        public static int Apply(string line)
        {
            string[] words = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return 0;
            string verb = words[0];
            int count = words.Length > 1 && int.TryParse(words[words.Length - 1], out int n) ? Math.Max(n, 0) : 1;
            if (verb == "quit") return -1;
            if (verb == "wait") return count;
            if (verb == "key" && words.Length > 1)
            {
                var keys = new KeyCode[words.Length - 1];
                for (int i = 1; i < words.Length; i++)
                    if (!Enum.TryParse(words[i], true, out keys[i - 1])) { Console.WriteLine("unknown key: " + words[i] + " (a KeyCode name)"); return 0; }
                foreach (KeyCode key in keys) Input.PressKey(key);
                return 2;
            }
            if (verb == "type")
            {
                foreach (TMPro.TMP_InputField field in UnityEngine.Object.FindObjectsOfType<TMPro.TMP_InputField>())
                    if (field.isFocused) { field.text += line.Trim().Substring(verb.Length).Trim(); return 1; }
                Console.WriteLine("no input field has the focus");
                return 0;
            }
            Rewired.Player input = Rewired.ReInput.players.GetPlayer(0);
            if (verb == "hold" && words.Length > 1)
            {
                int action = ActionId(words[1]);
                if (action < 0) return 0;
                input.Hold(action);
                s_held = action;
                return Math.Max(count, 1) + 1;
            }
            int id = ActionId(verb);
            if (id < 0) return 0;
            input.Press(id);
            return 2;
        }

        static int ActionId(string name)
        {
            foreach (var field in typeof(RewiredConsts.InputActions).GetFields())
                if (string.Equals(field.Name, name, StringComparison.OrdinalIgnoreCase)) return (int)field.GetValue(null);
            Console.WriteLine("unknown command: " + name + " (an action of RewiredConsts.InputActions, hold ACTION N, key KEY..., type TEXT, wait N or quit)");
            return -1;
        }
    }
}
