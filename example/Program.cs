// The host's part (what Unity's player does): starts the event server stand-in unless --hens-url names
// one, loads the first scene, then reads commands from standard input, one per line, feeding input and
// running frames, and after each one prints what the screens show. "help" lists the commands.
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using EventServerStandIn;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public static class Program
{
    const string Help = @"commands:
  press <control>          hold a control, e.g. press <Keyboard>/space
  release <control>        let it go
  move <stick> <x> <y>     e.g. move <Gamepad>/leftStick 1 0
  tap <control> [frames]   press, run frames (1), release, run a frame
  frames <n>               run n frames of 1/60 s
  wait <seconds>           run frames in real time (lets web requests finish)
  click <object path>      point at a button, press and release it
  hover <object path>      point at a button; leave <object path> moves away
  slide <object path> <v>  set a slider's value
  send <object path> <method> [true|false|number|text]   a message, as an inspector-wired event
  an object path may end in #n: the n-th active object there, e.g. Canvas/Controls/Clavier/ControlRow(Clone)#2
  help                     this list
  quit";

    public static int Main(string[] args)
    {
        string url = Option(args, "--hens-url", null);
        EventServer server = null;
        if (url == null)
        {
            // With no --hens-url, serves locally on a free loopback port; the numbers are medal
            // limits in hundredths, bronze first.
            server = new EventServer(FreePort(), 6000, 4500, 3000, 2000);
            url = server.Url;
        }
        Console.WriteLine("event server: " + url);
        Application.logMessageReceived += (message, stack, type) => Console.WriteLine("[" + type + "] " + message);
        Scenes.Register();
        // Set before the first scene is loaded, so that scene's components find the server address
        // and id already there.
        Globals.Instance.HENS_URL = url;
        Globals.Instance.externalId = Option(args, "--external-id", "player-1");
        EngineLoop.LoadScene(Option(args, "--scene", "MainMenu"));
        EngineLoop.Frame();
        Show();

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines starting with # are skipped, so a command file can carry
            // comments.
            if (words.Length == 0 || words[0].StartsWith("#")) continue;
            if (words[0] == "quit") break;
            // Missing words, unreadable numbers, unknown commands and unfound paths print the line
            // and the help and go on; any other exception ends the program.
            try
            {
                Run(words);
                if (words[0] != "help") Show();
            }
            catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException)
            {
                Console.WriteLine("? " + line + "\n" + Help);
            }
        }
        server?.Dispose();
        return 0;
    }

    static void Run(string[] words)
    {
        switch (words[0])
        {
            case "press": InputSystem.Press(words[1]); break;
            case "release": InputSystem.Release(words[1]); break;
            case "move": InputSystem.Move(words[1], new Vector2(Number(words[2]), Number(words[3]))); break;
            case "tap": Tap(words[1], words.Length > 2 ? int.Parse(words[2]) : 1); break;
            case "frames": EngineLoop.Frames(int.Parse(words[1])); break;
            case "wait":
                // "wait 0.5" runs 30 frames, each followed by 16 ms of sleep, so real time passes
                // for requests in flight.
                for (int i = 0; i < Number(words[1]) * 60; i++)
                {
                    EngineLoop.Frame();
                    Thread.Sleep(16);
                }
                break;
            case "click": Click(words[1]); break;
            case "hover": Find(words[1]).GetComponent<Selectable>().OnPointerEnter(); break;
            case "leave": Find(words[1]).GetComponent<Selectable>().OnPointerExit(); break;
            case "slide": Find(words[1]).GetComponent<Slider>().value = Number(words[2]); break;
            // The words after the method are joined again, so text with spaces is one argument;
            // with none, null is sent.
            case "send": Find(words[1]).SendMessage(words[2], words.Length > 3 ? Argument(string.Join(" ", words.Skip(3))) : null); break;
            case "help": Console.WriteLine(Help); break;
            default: throw new ArgumentException(words[0]);
        }
    }

    /// <summary>Holds a control for some frames, then lets it go for one.</summary>
    public static void Tap(string control, int frames)
    {
        // The frame after the release lets the game see it before the next command runs.
        InputSystem.Press(control);
        EngineLoop.Frames(frames);
        InputSystem.Release(control);
        EngineLoop.Frame();
    }

    /// <summary>Points at a button, presses and releases it.</summary>
    public static void Click(string path)
    {
        // The calls come in the order a real pointer sends them: enter, down, up, exit.
        Button button = Find(path).GetComponent<Button>();
        button.OnPointerEnter();
        button.OnPointerDown();
        button.OnPointerUp();
        button.OnPointerExit();
    }

    static void Show()
    {
        Console.WriteLine("scene " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name + ", frame " + Time.frameCount + ", time " + Time.time.ToString("0.00", CultureInfo.InvariantCulture));
        // A screen is a direct child of the Canvas; FindObjectsOfType lists only active objects,
        // so closed screens are left out.
        Console.WriteLine("screens: " + string.Join(", ", UnityEngine.Object.FindObjectsOfType<RectTransform>().Where(r => r.parent && r.parent.name == "Canvas").Select(r => r.name)));
        Player player = UnityEngine.Object.FindObjectOfType<Player>();
        if (player)
        {
            Console.WriteLine("player at " + player.rb2d.position + ", velocity " + player.velocity + ", " + player.getPhysicState());
        }
        foreach (Text text in UnityEngine.Object.FindObjectsOfType<Text>().Where(t => t.enabled && t.text != ""))
        {
            Console.WriteLine("  " + Path(text.transform) + ": " + text.text);
        }
    }

    static string Path(Transform t) { return t.parent ? Path(t.parent) + "/" + t.name : t.name; }

    /// <summary>The object at the path; a path ending in #n is the n-th active one there, in the order they were made.</summary>
    static GameObject Find(string path)
    {
        int hash = path.LastIndexOf('#');
        // Without #, GameObject.Find. With #n, a path starting with / must match whole, any other
        // only the end; n counts from 1, and 0 or too large finds nothing.
        GameObject found = hash < 0 ? GameObject.Find(path) : UnityEngine.Object.FindObjectsOfType<Transform>()
            .Where(t => path.StartsWith("/") ? "/" + Path(t) == path.Substring(0, hash) : ("/" + Path(t)).EndsWith("/" + path.Substring(0, hash)))
            .ElementAtOrDefault(int.Parse(path.Substring(hash + 1)) - 1)?.gameObject;
        return found ?? throw new ArgumentException("no active object " + path);
    }

    static object Argument(string text)
    {
        // Booleans first, then an invariant-culture number, so "1" becomes a float and "yes" stays
        // text.
        if (bool.TryParse(text, out bool b)) return b;
        if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) return f;
        return text;
    }

    /// <summary>
    /// Invariant culture, so 0.5 reads the same under every locale.
    /// </summary>
    static float Number(string text) { return float.Parse(text, CultureInfo.InvariantCulture); }

    static string Option(string[] args, string name, string fallback)
    {
        int i = Array.IndexOf(args, name);
        // A name given last, with no value after it, gets the fallback.
        return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
    }

    public static int FreePort()
    {
        // Port 0 makes the system choose one; the listener is stopped so the caller can bind that
        // port.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
