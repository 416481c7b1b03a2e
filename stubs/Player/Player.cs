// Stand-in for the Unity player: the host's part of a run, no more. It starts the game's server stand-in on a free
// loopback port (logging each call it answers, its players kept in the data folder) and hands its URL to the game
// through the setting Setup reads, sets the folder for saved data, creates the boot object (Setup) as the boot scene
// did, and runs the frame loop at 30 frames a second; when the run ends the player quits as the engine does
// (PlayerPrefs are saved). The log goes to the console, and so does each window as it opens and closes (what the
// screen would show). Lines typed on standard input stand for the player's touches:
//   click <Window>/<name>[/<name>…]  click the named object of the open window (or the collider below it); a name
//                                    may hold a '/', and <name>#N is the Nth object of that name (depth first)
//   type <Window>/<name>… <text>     set the text of the UIInput there and submit it (the return key)
//   drag <Window>/<name>… <Window>/<name>…  drag the first object onto the second (start, move, drop)
//   press <Window>/<name>…           put a finger down on the object and hold it
//   release <Window>/<name>…         lift the finger from the object
//   slide <Window>/<name>… <0..1>    move the UISlider there to the value
//   back                             press the device's back button
//   touch <N>                        hold N fingers on the screen for one frame (4 toggles the debug menu)
//   gui <label>                      press the debug GUI button with that label
//   frames <N>                       let N frames pass before the next command
//   quit                             end the run
// Usage: Player [--data <folder>] [--frames <N>] [--debug-menu]. With --frames the run ends after N frames; without
// it, it ends on quit, at the end of the input, or when the game quits. --debug-menu is a development build's
// DebugSettings.EnableDebugMenu.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;

static class Player
{
    const float FrameSeconds = 1f / 30f;
    // A touch waits this many frames for its window to be open.
    const int WaitFrames = 300;

    static readonly BlockingCollection<string> _input = new BlockingCollection<string>();
    static int _frame;
    static int _pauseUntil;
    static string _waiting;
    static int _waitingSince;
    static bool _quit;

    static int Main(string[] args)
    {
        string data = null;
        int frames = -1;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
            else if (args[i] == "--frames" && i + 1 < args.Length) frames = int.Parse(args[++i]);
            else if (args[i] == "--debug-menu") DebugSettings.EnableDebugMenu = true;
            else
            {
                Console.Error.WriteLine("usage: Player [--data <folder>] [--frames <N>] [--debug-menu]");
                return 2;
            }
        }
        Application.persistentDataPath = data ?? Directory.CreateTempSubdirectory("PerformanceUpgrades-").FullName;
        Directory.CreateDirectory(Application.persistentDataPath);

        using (SparxServer.Server server = new SparxServer.Server(0, Application.persistentDataPath))
        {
            server.Log = Console.Out;
            Console.WriteLine("SparxServer listening on " + server.Url);
            Environment.SetEnvironmentVariable(Setup.ApiUrlSetting, server.Url);
            new Thread(ReadInput) { IsBackground = true }.Start();

            new GameObject("Setup").AddComponent<Setup>();
            WindowManager.Instance.WindowOpenNotification += ShowWindow;

            Stopwatch clock = Stopwatch.StartNew();
            while (!_quit && !Application.quitRequested && (frames < 0 || _frame < frames))
            {
                RunCommands(frames < 0);
                FrameLoop.Step(FrameSeconds);
                Input.touches = null;
                _frame++;
                int ahead = (int)(_frame * FrameSeconds * 1000 - clock.ElapsedMilliseconds);
                if (ahead > 0) Thread.Sleep(ahead);
            }
            Application.Exit();
        }
        return 0;
    }

    static void ReadInput()
    {
        string line;
        while ((line = Console.ReadLine()) != null) _input.Add(line);
        _input.CompleteAdding();
    }

    static void ShowWindow(WindowManager.WindowInfo info)
    {
        Console.WriteLine("[screen] " + info.name + " opening on " + info.layer);
        info.AddListenerOnce(WindowManager.WindowInfo.Event.OPENED, i => Console.WriteLine("[screen] " + i.name + " open"));
        info.AddListenerOnce(WindowManager.WindowInfo.Event.CLOSED, i => Console.WriteLine("[screen] " + i.name + " closed"));
    }

    // Runs the typed commands that are due before this frame.
    static void RunCommands(bool endOnEndOfInput)
    {
        while (!_quit && _frame >= _pauseUntil)
        {
            if (_waiting != null)
            {
                if (!Touch(_waiting, _frame - _waitingSince >= WaitFrames)) return;
                _waiting = null;
                continue;
            }
            string line;
            if (!_input.TryTake(out line))
            {
                if (_input.IsCompleted && endOnEndOfInput) _quit = true;
                return;
            }
            line = line.Trim();
            if (line.Length == 0) continue;
            string[] words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            string rest = words.Length > 1 ? words[1].Trim() : string.Empty;
            switch (words[0])
            {
                case "click":
                case "type":
                case "drag":
                case "press":
                case "release":
                case "slide":
                    _waiting = line;
                    _waitingSince = _frame;
                    break;
                case "back":
                    WindowManager.Instance.HandleBackButton();
                    break;
                case "touch":
                    Input.touches = new Touch[int.Parse(rest)];
                    break;
                case "gui":
                    FrameLoop.PressGuiButton(rest);
                    break;
                case "frames":
                    _pauseUntil = _frame + int.Parse(rest);
                    break;
                case "quit":
                    _quit = true;
                    break;
                default:
                    Console.WriteLine("[input] unknown command: " + line);
                    break;
            }
        }
    }

    // A touch: done (true) once its window is open and the object is there; given up when late.
    static bool Touch(string line, bool late)
    {
        string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        GameObject target = words.Length > 1 ? FindInOpenWindow(words[1]) : null;
        GameObject onto = words[0] != "drag" ? target : words.Length > 2 ? FindInOpenWindow(words[2]) : null;
        if (target == null || onto == null)
        {
            string missing = target == null ? (words.Length > 1 ? words[1] : "?") : (words.Length > 2 ? words[2] : "?");
            if (late) Console.WriteLine("[input] nothing open at " + missing + ": " + line);
            return late;
        }
        switch (words[0])
        {
            case "click":
                UICamera.Click(Touched(target));
                break;
            case "press":
            case "release":
                UICamera.Press(Touched(target), words[0] == "press");
                break;
            case "drag":
                // The finger goes down on the first object, moves to the second and lifts there.
                GameObject dragged = Touched(target);
                Vector3 move = onto.transform.position - target.transform.position;
                UICamera.Press(dragged, true);
                UICamera.DragStart(dragged);
                UICamera.Drag(dragged, new Vector2(move.x, move.y));
                UICamera.Notify(Touched(onto), "OnDrop", dragged);
                UICamera.DragEnd(dragged);
                UICamera.Press(dragged, false);
                break;
            case "slide":
                UISlider slider = target.GetComponentInChildren<UISlider>();
                if (slider == null)
                {
                    Console.WriteLine("[input] no slider at " + words[1]);
                    break;
                }
                float from = slider.value;
                slider.value = float.Parse(words.Length > 2 ? words[2] : "0", System.Globalization.CultureInfo.InvariantCulture);
                Console.WriteLine("[input] " + words[1] + " slid from " + from + " to " + slider.value);
                break;
            default:
                UIInput input = target.GetComponentInChildren<UIInput>();
                if (input == null)
                {
                    Console.WriteLine("[input] no text field at " + words[1]);
                    break;
                }
                input.value = words.Length > 2 ? words[2] : string.Empty;
                input.Submit();
                break;
        }
        return true;
    }

    // What a finger on the object touches: its collider, or the one below it.
    static GameObject Touched(GameObject target)
    {
        BoxCollider collider = target.GetComponent<BoxCollider>() ?? target.GetComponentInChildren<BoxCollider>();
        return collider != null ? collider.gameObject : target;
    }

    // "Window/a/b": the object named b below the object named a in the open window of that name.
    static GameObject FindInOpenWindow(string path)
    {
        string[] names = path.Split('/');
        foreach (Window window in UnityEngine.Object.FindObjectsOfType<Window>())
        {
            if (window.name != names[0] || window.state != Window.State.Open) continue;
            GameObject found = FindBelow(window.gameObject, names, 1);
            if (found != null) return found;
        }
        return null;
    }

    // The object at names[first…] below root. A name may hold '/' (the longest one that fits is tried first), and
    // "a#N" is the Nth object named a (depth first).
    static GameObject FindBelow(GameObject root, string[] names, int first)
    {
        if (first == names.Length) return root;
        for (int last = names.Length - 1; last >= first; last--)
        {
            string name = string.Join("/", names, first, last - first + 1);
            int hash = name.LastIndexOf('#'), n;
            if (hash > 0 && int.TryParse(name.Substring(hash + 1), out n)) name = name.Substring(0, hash);
            else n = 1;
            GameObject[] matches = EB.Util.GetObjectsExactMatch(root, name);
            GameObject found = n >= 1 && n <= matches.Length ? FindBelow(matches[n - 1], names, last + 1) : null;
            if (found != null) return found;
        }
        return null;
    }
}
