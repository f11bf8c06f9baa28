// The launcher does Unity's part and nothing of the game's own flow: it sets the application paths,
// applies the debug toggles an editor would flip, puts the scene object with `Game` in the scene and runs
// the frame loop. It is the screen, mouse and keyboard too: it reads commands on stdin.
//
//   dotnet run --project Launcher -- [--data DIR] [--persistent DIR] [--endpoint URL] [--battle-report URL] [--fps N] [Toggle=value ...]
//   (--endpoint: the json.php address of the game server, default http://127.0.0.1:8080/json.php;
//    --battle-report: the GM tool's battle report page the replay window downloads from, {0} the battle id,
//    default /GMTool/getBattleReport.php?id={0} on the endpoint's server)
//   dotnet run --project Launcher -- --scene car [--fps N]   (the car screens' scene instead of Game: CarScene.cs)
//
// Commands: click <path or IMGUI label or #N> | type <path or #N> <text> | key <KeyCode> | axis <name> <value>
//           | drag <path> <dx> <dy> [<seconds>] | where <path> | mouse <x> <y> | hold <KeyCode> | release <KeyCode>
//           | wait <seconds> | show | quit
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Assets.Target.Common.Tools;
using DALRITRO.Network.Http;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Launcher
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string data = Path.Combine(Directory.GetCurrentDirectory(), "Assets");
            string persistent = Path.Combine(Path.GetTempPath(), "moba-persistent");
            // the game server stand-in's default address: no run goes to the address written in the code
            string endpoint = "http://127.0.0.1:8080/json.php";
            string battleReport = null;
            int fps = 40;
            string sceneName = null;
            List<string> toggles = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--data": data = Path.GetFullPath(args[++i]); break;
                    case "--persistent": persistent = Path.GetFullPath(args[++i]); break;
                    case "--endpoint": endpoint = args[++i]; break;
                    case "--battle-report": battleReport = args[++i]; break;
                    case "--fps": fps = int.Parse(args[++i]); break;
                    case "--scene": sceneName = args[++i]; break;
                    default: toggles.Add(args[i]); break;
                }
            }

            Scene scene = sceneName == "car" ? Scene.StartCar() : Scene.Start(data, persistent, endpoint, toggles, null, battleReport);
            float dt = 1f / fps;

            // stdin is read on its own thread; the commands run on the main thread, between frames
            BlockingCollection<string> commands = new BlockingCollection<string>();
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) commands.Add(line);
                commands.CompleteAdding();
            }) { IsBackground = true };
            reader.Start();

            float waitUntil = 0f;
            var clock = System.Diagnostics.Stopwatch.StartNew();
            double next = 0;
            while (true)
            {
                if (Time.time >= waitUntil)
                {
                    string line;
                    if (commands.TryTake(out line))
                    {
                        float wait;
                        if (!scene.Run(line, out wait)) break;
                        waitUntil = Time.time + wait;
                    }
                    else if (commands.IsCompleted)
                    {
                        break;
                    }
                }
                Engine.Frame(dt);
                next += dt;
                double ahead = next - clock.Elapsed.TotalSeconds;
                if (ahead > 0) Thread.Sleep(TimeSpan.FromSeconds(ahead));
            }
            Engine.Quit();
            return 0;
        }
    }

    /// <summary>The scene with the game object, and what a player does on it.</summary>
    public sealed partial class Scene
    {
        readonly TextWriter mOut;
        // a finger kept down by `drag ... <seconds>`
        Func<bool> mLift;

        Scene(TextWriter output) { mOut = output; }

        /// <summary>Sets the paths and toggles, and puts the object carrying `Game` into an empty scene.</summary>
        public static Scene Start(string dataPath, string persistentPath, string endpoint, IEnumerable<string> toggles, TextWriter output = null, string battleReport = null)
        {
            Application.dataPath = dataPath;
            Application.streamingAssetsPath = Path.Combine(dataPath, "StreamingAssets");
            Application.persistentDataPath = persistentPath;
            Directory.CreateDirectory(persistentPath);

            foreach (string toggle in toggles)
            {
                int eq = toggle.IndexOf('=');
                if (eq <= 0) throw new ArgumentException("a toggle is Name=value: " + toggle);
                FieldInfo field = typeof(DebugToggles).GetField(toggle.Substring(0, eq), BindingFlags.Public | BindingFlags.Static);
                if (field == null) throw new ArgumentException("no such toggle: " + toggle);
                field.SetValue(null, Convert.ChangeType(toggle.Substring(eq + 1), field.FieldType, System.Globalization.CultureInfo.InvariantCulture));
            }
            // the HTTP client's address, as set in the inspector of a build for another server
            if (endpoint != null) HttpClient.singleton.Endpoint = endpoint;
            // the replay window's battle report page, on the same server unless given
            if (battleReport == null && endpoint != null) battleReport = new Uri(endpoint).GetLeftPart(UriPartial.Authority) + "/GMTool/getBattleReport.php?id={0}";
            if (battleReport != null) PrinoVio.BattleReplayWindow.BattleReportUrl = battleReport;

            GameObject root = new GameObject("Game");
            Game game = root.AddComponent<Game>();
            // the systems architecture's own HTTP client too, before the first frame starts its login
            if (endpoint != null) game.Systems.Acquire<Assets.Target.App.Game.Systems.Net.NetSystem>().HTTP.Endpoint = endpoint;
            return new Scene(output ?? Console.Out);
        }

        /// <summary>Runs one command; false to quit. wait: seconds of game time before the next command.</summary>
        public bool Run(string line, out float wait)
        {
            wait = 0f;
            if (mLift != null)
            {
                mLift();
                mLift = null;
            }
            string[] words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) return true;
            string rest = words.Length > 1 ? words[1].Trim() : "";
            switch (words[0])
            {
                case "click":
                    {
                        GameObject target = Find(rest);
                        int control;
                        if (rest.StartsWith("#") && int.TryParse(rest.Substring(1), out control)) GUI.Click(control);
                        else if (target != null) UIInput.Click(target);
                        else GUI.Click(rest);
                        break;
                    }
                case "type":
                    {
                        string[] parts = rest.Split(new[] { ' ' }, 2);
                        GameObject target = Find(parts[0]);
                        string text = parts.Length > 1 ? parts[1] : "";
                        if (target != null) UIInput.Type(target, text);
                        else
                        {
                            GUIControl field = GUI.LastPass.FirstOrDefault(c => c.Kind == "TextField" && "#" + c.Index == parts[0]);
                            if (field != null) GUI.Type(field.Index, text);
                            else mOut.WriteLine("no such field: " + parts[0]);
                        }
                        break;
                    }
                case "key":
                    {
                        KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), rest, true);
                        Input.Press(key);
                        Input.Release(key);
                        break;
                    }
                case "axis":
                    {
                        string[] parts = rest.Split(' ');
                        Input.SetAxis(parts[0], Number(parts[1]));
                        break;
                    }
                case "drag":
                    {
                        string[] parts = rest.Split(' ');
                        GameObject target = Find(parts[0]);
                        var delta = new Vector2(Number(parts[1]), Number(parts[2]));
                        if (parts.Length > 3)
                        {
                            // the finger stays down there for that long, and is lifted before the next command
                            mLift = UIInput.Press(target, delta);
                            if (mLift == null) mOut.WriteLine("nothing to drag: " + parts[0]);
                            else wait = Number(parts[3]);
                        }
                        else if (target == null || !UIInput.Drag(target, delta)) mOut.WriteLine("nothing to drag: " + parts[0]);
                        break;
                    }
                case "where":
                    Where(rest);
                    break;
                // the hand on the mouse and keys: a point on the screen, a key (or Mouse0) held down until released
                case "mouse":
                    {
                        string[] parts = rest.Split(' ');
                        Input.MoveMouse(Number(parts[0]), Number(parts[1]));
                        break;
                    }
                case "hold":
                    Input.Press((KeyCode)Enum.Parse(typeof(KeyCode), rest, true));
                    break;
                case "release":
                    Input.Release((KeyCode)Enum.Parse(typeof(KeyCode), rest, true));
                    break;
                case "wait":
                    wait = Number(rest);
                    break;
                case "show":
                    Show();
                    break;
                case "quit":
                    return false;
                default:
                    mOut.WriteLine("unknown command: " + words[0]);
                    break;
            }
            return true;
        }

        /// <summary>A number as the commands write it (a point for the decimals, whatever the machine's culture).</summary>
        static float Number(string text)
        {
            return float.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>A GameObject by its full path, or by the end of its path.</summary>
        static GameObject Find(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            GameObject found = GameObject.Find(path);
            if (found != null) return found;
            string suffix = "/" + path.Trim('/');
            foreach (GameObject root in Engine.RootObjects)
                foreach (Transform t in root.GetComponentsInChildren<Transform>())
                    if (t.gameObject.activeInHierarchy && ("/" + PathOf(t)).EndsWith(suffix, StringComparison.Ordinal))
                        return t.gameObject;
            return null;
        }

        static string PathOf(Transform t)
        {
            return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
        }

        /// <summary>Prints the active windows with their texts and buttons, and what the last IMGUI pass drew.</summary>
        void Show()
        {
            foreach (GameObject root in Engine.RootObjects)
            {
                if (!root.activeInHierarchy) continue;
                foreach (Transform t in root.GetComponentsInChildren<Transform>())
                {
                    string line = null;
                    Text text = t.GetComponent<Text>();
                    if (t.GetComponent<Button>() != null) line = "[button]";
                    else if (t.GetComponent<InputField>() != null) line = "[input] " + t.GetComponent<InputField>().text;
                    else if (t.GetComponent<Toggle>() != null) line = "[toggle] " + (t.GetComponent<Toggle>().isOn ? "on" : "off");
                    else if (text != null && !string.IsNullOrEmpty(text.text)) line = "\"" + text.text + "\"";
                    else if (t.parent == null || t.parent.parent == null) line = "";
                    if (line != null) mOut.WriteLine(PathOf(t) + (line.Length > 0 ? "  " + line : ""));
                }
            }
            foreach (GUIControl c in GUI.LastPass)
                mOut.WriteLine("imgui #{0} {1} {2} {3}", c.Index, c.Kind, c.Text, c.Value ?? "");
        }
    }
}
