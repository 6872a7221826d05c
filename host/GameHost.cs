// The host example: plays the engine's and the device's part. It starts the game-server stand-in, points GAME_SERVER at it,
// loads the first scene and runs the frame loop, driven by text commands (click, type, drag, wait, back, away, screen, quit).
using System;
using System.IO;
using System.Linq;
using GameServer;
using UnityEngine;

namespace Host
{
    public sealed class GameHost : IDisposable
    {
        public readonly StandInServer Server;

        // serverData: the stand-in server's answers; persistent: the device's storage (persistentDataPath, PlayerPrefs).
        public GameHost(string serverData, string persistent)
        {
            Server = new StandInServer(serverData);
            Environment.SetEnvironmentVariable("GAME_SERVER", Server.Address);
            Engine.Reset();
            Engine.DataFolder = persistent;
            Application.LoadLevel(0);
            Engine.Step();
        }

        // Runs one command line; false when the host should stop.
        public bool Execute(string line, TextWriter output)
        {
            string[] parts = line.Trim().Split(' ', 2);
            string rest = parts.Length > 1 ? parts[1].Trim() : "";
            switch (parts[0])
            {
                case "": return true;
                case "quit": return false;
                case "wait":
                    Engine.Run(float.Parse(rest, System.Globalization.CultureInfo.InvariantCulture));
                    break;
                case "back":
                    Input.Pressed = KeyCode.Escape;
                    Engine.Step();
                    Input.Pressed = null;
                    break;
                case "away":
                    long away = long.Parse(rest);
                    // the machine's clock cannot move: the server's and the server time the game keeps move on as the device's would
                    Engine.Away(away, () => { Server.Clock += away; GameTime.ServerUnix += away; });
                    Engine.Step();
                    break;
                case "screen":
                    output.WriteLine(NGUIScreen.Describe());
                    foreach (var n in UTNotifications.Manager.Instance.Scheduled.OrderBy(n => n.Key))
                        output.WriteLine("notification " + n.Key + ": " + n.Value.time.ToString("yyyy-MM-dd HH:mm:ss") + " " + n.Value.title);
                    break;
                case "click":
                    GameObject target = Find(rest, output);
                    if (!InFrame(() => NGUIScreen.Click(target))) output.WriteLine("cannot click " + rest);
                    break;
                case "drag":
                    for (string left = rest; left.Length > 0; Engine.Step())
                    {
                        int end = FindPathEnd(left);
                        NGUIScreen.Hold(Find(left.Substring(0, end), output));
                        left = left.Substring(end).TrimStart();
                    }
                    NGUIScreen.Hold(null);
                    Engine.Step();
                    break;
                case "type":
                    int space = FindPathEnd(rest);
                    GameObject input = Find(rest.Substring(0, space), output);
                    if (!InFrame(() => NGUIScreen.Type(input, rest.Substring(space).TrimStart())))
                        output.WriteLine("cannot type into " + rest.Substring(0, space));
                    break;
                default:
                    output.WriteLine("unknown command: " + parts[0]);
                    break;
            }
            return !Engine.QuitRequested;
        }

        // The player's input is handled inside a frame, as in Unity: after Start, beside the Updates.
        static bool InFrame(Func<bool> input)
        {
            bool done = false;
            Engine.InFrame(() => done = input());
            Engine.Step();
            return done;
        }

        static GameObject Find(string path, TextWriter output)
        {
            GameObject go = path.Contains('#') ? FindNth(path.TrimStart('/')) : GameObject.Find("/" + path.TrimStart('/'));
            if (go == null) output.WriteLine("no object " + path);
            return go;
        }

        // "Name#n" in a path names the n-th active child of that name (objects made from one prefab side by side).
        static GameObject FindNth(string path)
        {
            Transform at = null;
            foreach (string part in path.Split('/'))
            {
                int hash = part.LastIndexOf('#'), n = hash < 0 ? 1 : int.Parse(part.Substring(hash + 1));
                string name = hash < 0 ? part : part.Substring(0, hash);
                if (at == null) { at = GameObject.Find("/" + name)?.transform; if (at == null) return null; continue; }
                Transform next = null;
                for (int i = 0; i < at.childCount && next == null; i++)
                    if (at.GetChild(i).name == name && at.GetChild(i).gameObject.activeInHierarchy && --n == 0) next = at.GetChild(i);
                if ((at = next) == null) return null;
            }
            return at.gameObject;
        }

        // Object names may hold spaces: the path is the longest prefix that names an active object.
        static int FindPathEnd(string text)
        {
            for (int i = text.Length; i > 0; i = text.LastIndexOf(' ', i - 1))
                if ((i == text.Length || text[i] == ' ') && GameObject.Find("/" + text.Substring(0, i).TrimStart('/')) != null) return i;
            int first = text.IndexOf(' ');
            return first < 0 ? text.Length : first;
        }

        public void Dispose() { Server.Dispose(); }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            string data = Environment.GetEnvironmentVariable("GAME_DATA") ?? FindUp(Path.Combine("stubs", "GameServer", "data"));
            string persistent = Environment.GetEnvironmentVariable("GAME_PERSISTENT") ?? Path.Combine(Path.GetTempPath(), "game-host");
            TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
            using (GameHost host = new GameHost(data, persistent))
            {
                string line;
                while ((line = input.ReadLine()) != null && host.Execute(line, Console.Out)) { }
            }
            return 0;
        }

        static string FindUp(string relative)
        {
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
                    if (Directory.Exists(Path.Combine(d.FullName, relative))) return Path.Combine(d.FullName, relative);
            return relative;
        }
    }
}
