// The engine's part of the game, as Unity would play it: starts the stand-ins, loads the Login scene and turns typed
// commands into input, contacts and other players for the frame loop. The tests drive the game through the same calls.
using System;
using System.Globalization;
using System.Linq;
using ExitGames.Client.Photon;
using Neo;
using Photon.Pun;
using PlayFab;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Game
{
    /// <summary>
    /// Set by the first Start in a process; the proxy variables and the layout registrations are
    /// kept across later Start calls, while every step after the guard runs on each call.
    /// </summary>
    private static bool _registered;

    public static void Start(bool phone = false)
    {
        if (!_registered)
        {
            var node = NeoNode.Start();
            // Both spellings are set because HTTP clients differ in which case of the variable
            // they read; the value is whatever NeoNode.Start returned.
            Environment.SetEnvironmentVariable("HTTP_PROXY", node);
            Environment.SetEnvironmentVariable("http_proxy", node);
            Layouts.Register();
            _registered = true;
        }
        // These resets and the Login load run on every call, so a second Start begins again at the
        // Login scene with the mobile flag applied afresh.
        Engine.Reset();
        PhotonServer.Reset();
        PlayFabBackEnd.Load();
        BorderlessWindow.Reset();
        Application.isMobilePlatform = phone;
        SceneManager.LoadScene("Login");
        Engine.Frame();
    }

    /// <summary>
    /// Tries the exact name, then the name with the "(Clone)" suffix that instantiated copies
    /// carry; GameObject.Find returns only active objects, so a hidden panel must be shown before
    /// it can be clicked or typed into.
    /// </summary>
    public static GameObject Find(string name) =>
        GameObject.Find(name) ?? GameObject.Find(name + "(Clone)")
        ?? throw new ArgumentException("No active object named " + name);

    public static void Click(string name)
    {
        // Sends a pointer click to the object's click handlers the way the event system does, so
        // buttons wired with persistent listeners in Kit.Button run their method.
        ExecuteEvents.Execute(Find(name), new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
        Engine.Frame();
    }

    public static void Type(string name, string text)
    {
        var go = Find(name);
        // The TMP input field is tried first, then a Slider, then a legacy InputField; for a
        // slider the text is parsed as a number, so "type VolumeSlider 0.5" sets 0.5 and letters
        // throw a FormatException that Command reports.
        var tmp = go.GetComponent<TMP_InputField>();
        if (tmp != null) tmp.text = text;
        else if (go.GetComponent<Slider>() != null) go.GetComponent<Slider>().value = Seconds(text);
        else go.GetComponent<InputField>().text = text;
        Engine.Frame();
    }

    public static void Key(KeyCode key, float seconds = 0f)
    {
        Input.SetKey(key, true);
        Engine.Frame();
        // The first Engine.Frame counts against the hold, so "key W 2" keeps W down for one frame
        // plus a run of 2 minus FrameTime; the release then gets its own frame.
        Engine.Run(seconds - Engine.FrameTime);
        Input.SetKey(key, false);
        Engine.Frame();
    }

    public static void Enter(string a, string b) => Touch(a, b, "OnTriggerEnter");
    public static void Leave(string a, string b) => Touch(a, b, "OnTriggerExit");

    private static void Touch(string a, string b, string message)
    {
        // B is the object with the trigger, found before others of the same name; without a collider of its own, the
        // first collider among its children.
        var first = Find(a);
        var trigger = UnityEngine.Object.FindObjectsOfType<Collider>().FirstOrDefault(c => c.name == b) ?? Find(b).GetComponentInChildren<Collider>();
        var second = trigger?.gameObject ?? Find(b);
        // A receives B's collider and B receives A's own collider, which is null when A has none;
        // DontRequireReceiver keeps a side without a handler from throwing.
        first.SendMessage(message, trigger, SendMessageOptions.DontRequireReceiver);
        second.SendMessage(message, first.GetComponent<Collider>(), SendMessageOptions.DontRequireReceiver);
        Engine.Frame();
    }

    // A's controller touches B, or A's body and B touch each other.
    public static void Hit(string a, string b)
    {
        GameObject first = Find(a), second = Find(b);
        var controller = first.GetComponent<CharacterController>();
        if (controller != null)
        {
            // With A at the origin and B at (3,0,4), direction is (3,0,4) with length 5, and the
            // two unit vectors are -(0.6,0,0.8) and (0.6,0,0.8); only A gets the message.
            var direction = second.transform.position - first.transform.position;
            first.SendMessage("OnControllerColliderHit", new ControllerColliderHit(controller, second.GetComponent<Collider>(),
                second.transform.position, -direction.normalized, direction.normalized, direction.magnitude), SendMessageOptions.DontRequireReceiver);
        }
        else
        {
            // Without a controller each side gets OnCollisionEnter carrying the other's collider.
            first.SendMessage("OnCollisionEnter", new Collision(second.GetComponent<Collider>()), SendMessageOptions.DontRequireReceiver);
            second.SendMessage("OnCollisionEnter", new Collision(first.GetComponent<Collider>()), SendMessageOptions.DontRequireReceiver);
        }
        Engine.Frame();
    }

    // The other player's client loads the room's scene and, as its ServerManager does, puts its "Player" in it.
    public static void Join(string nickName)
    {
        PhotonServer.AddPlayer(nickName);
        var scene = SceneManager.GetActiveScene().name;
        // The Login and MainMenu layouts have no SpawnPoint, so there the player is only added to
        // the room; in any other scene without a SpawnPoint, Find throws.
        if (scene != "MainMenu" && scene != "Login") PhotonServer.InstantiateAs(nickName, "Player", Find("SpawnPoint").transform.position);
        Engine.Run(0.1f);
    }

    public static void Part(string nickName)
    {
        PhotonServer.RemovePlayer(nickName);
        Engine.Run(0.1f);
    }

    public static void Room(string name, string mode, string nickNames, int stadium = 1)
    {
        // The properties carry the version from ServerManager, the mode, the raw comma list and
        // the stadium number; the same list split on commas becomes the players, so "alice,bob"
        // gives two players and names cannot contain commas.
        PhotonServer.MakeRoom(name, new Hashtable
        {
            { "gameVersion", ServerManager.DogeRiftVersion }, { "gameMode", mode }, { "playersInRoom", nickNames }, { "selectedStadium", stadium }
        }, nickNames.Split(','));
        Engine.Run(0.1f);
    }

    // The phone's on-screen joystick.
    public static void Stick(float horizontal, float vertical)
    {
        var stick = Find("Joystick").GetComponent<FixedJoystick>();
        (stick.Horizontal, stick.Vertical) = (horizontal, vertical);
        Engine.Frame();
    }

    // One finger down at screen x `from`, moved to `to` and lifted.
    public static void Drag(float from, float to)
    {
        // Three frames at half the screen height: the touch begins at from, moves to to, and ends
        // at to.
        foreach (var (x, phase) in new[] { (from, TouchPhase.Began), (to, TouchPhase.Moved), (to, TouchPhase.Ended) })
        {
            Input.SetTouches(new Touch { position = new Vector2(x, Screen.height / 2f), phase = phase });
            Engine.Frame();
        }
        // Called with no touches after the lift, so no touch is set for later frames.
        Input.SetTouches();
    }

    public static void Scroll(float delta)
    {
        Input.Scroll(new Vector2(0, delta));
        Engine.Frame();
    }

    public static string Show()
    {
        // Each object's text comes from the first it has of TMP text, legacy Text, TMP input and
        // legacy input; objects with none are left out, and newlines become spaces so each object
        // keeps one line, such as "LoadingText: Loading...".
        var lines = UnityEngine.Object.FindObjectsOfType<GameObject>()
            .Select(go => (go.name, text: go.GetComponent<TMP_Text>()?.text ?? go.GetComponent<Text>()?.text
                                         ?? go.GetComponent<TMP_InputField>()?.text ?? go.GetComponent<InputField>()?.text))
            .Where(t => t.text != null)
            .Select(t => t.name + ": " + t.text.Replace("\n", " "));
        return "scene: " + SceneManager.GetActiveScene().name + "\n" + string.Join("\n", lines);
    }

    // One command a line; false when the game should end.
    public static bool Command(string line)
    {
        // At most three parts: the command, the first argument and the rest of the line, so "type
        // Chat hello there" types "hello there" and "room" finds its remaining words in parts[2].
        var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        // A blank line does nothing and keeps the game running.
        if (parts.Length == 0) return true;
        try
        {
            switch (parts[0])
            {
                case "click": Click(parts[1]); break;
                case "type": Type(parts[1], parts.Length > 2 ? parts[2] : ""); break;
                // A leading digit maps to the top-row key, so "key 1" parses KeyCode.Alpha1; an
                // optional third word is the hold time.
                case "key": Key(Enum.Parse<KeyCode>(char.IsDigit(parts[1][0]) ? "Alpha" + parts[1] : parts[1]), parts.Length > 2 ? Seconds(parts[2]) : 0f); break;
                case "axis": Input.SetAxis(parts[1], Seconds(parts[2])); Engine.Frame(); break;
                case "enter": Enter(parts[1], parts[2]); break;
                case "leave": Leave(parts[1], parts[2]); break;
                case "hit": Hit(parts[1], parts[2]); break;
                case "wait": Engine.Run(Seconds(parts[1])); break;
                case "join": Join(parts[1]); break;
                case "part": Part(parts[1]); break;
                case "room":
                    // "room Lobby Football alice,bob 2" gives rest = Football, alice,bob, 2 and
                    // calls Room("Lobby", "Football", "alice,bob", 2); without the last word the
                    // stadium is 1.
                    var rest = parts[2].Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    Room(parts[1], rest[0], rest[1], rest.Length > 2 ? int.Parse(rest[2]) : 1);
                    break;
                case "stick": Stick(Seconds(parts[1]), Seconds(parts[2])); break;
                case "drag": Drag(Seconds(parts[1]), Seconds(parts[2])); break;
                case "scroll": Scroll(Seconds(parts[1])); break;
                case "show": Console.WriteLine(Show()); break;
                case "quit": return false;
                // An unknown command prints the list and keeps running.
                default: Console.WriteLine("commands: click, type, key, axis, stick, drag, scroll, enter, leave, hit, wait, join, part, room, show, quit"); break;
            }
        }
        catch (Exception e) when (e is ArgumentException || e is IndexOutOfRangeException || e is FormatException || e is InvalidOperationException)
        {
            // Missing arguments, numbers or key names that do not parse, and objects Find cannot
            // see are printed, and the loop goes on; other exception types propagate.
            Console.WriteLine(e.Message);
        }
        // A command that leads the game to request quitting also ends the loop after that command.
        return !Application.quitRequested;
    }

    /// <summary>
    /// Parses every numeric argument, not only durations, with the invariant culture, so "0.5"
    /// reads the same under any locale and "0,5" fails.
    /// </summary>
    private static float Seconds(string text) => float.Parse(text, CultureInfo.InvariantCulture);
}
