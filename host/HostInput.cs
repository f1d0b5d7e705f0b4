/*
 * Turns console lines into actions on the running scene. Listen creates one object kept across
 * loads and a background reader thread, and each line is posted to EngineLoop so that Run works on
 * the engine's main loop and not on the reader thread. Run splits a line into at most three words
 * and picks the command by the first. Found resolves a scene path for the UI commands and Ball
 * resolves the local player's stats for the ball commands. Hold and Shot run as coroutines on this
 * object so their steps fall on successive frames, and problems are written to the console as a
 * line.
 */
using System;
using System.Collections;
using System.Linq;
using System.Threading;
using Barebones.MasterServer;
using UnityEngine;
using UnityEngine.UI;

// The engine's input part: each line typed is a tap, a held pointer, typed text, a key, a contact of the ball or,
// at the master, the end of a match. A reader thread hands the lines to the main loop, which runs them between frames.
public class HostInput : MonoBehaviour
{
    public static void Listen()
    {
        var g = new GameObject("HostInput");
        DontDestroyOnLoad(g);
        var input = g.AddComponent<HostInput>();
        // IsBackground keeps the reader from holding the process open; the loop ends when standard
        // input closes and ReadLine returns null.
        new Thread(() =>
        {
            for (string line; (line = Console.ReadLine()) != null;)
            {
                // The for-loop variable is a single variable shared by all iterations, so the
                // posted lambda captures this per-line copy instead.
                var l = line;
                EngineLoop.Post(() => input.Run(l));
            }
        }) { IsBackground = true }.Start();
    }

    void Run(string line)
    {
        // At most three parts: "type Canvas/Name hello world" gives type, Canvas/Name and "hello
        // world", so typed text keeps its spaces; rest is everything after the command word, read
        // as a single path or number.
        var w = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return;
        var rest = w.Length > 1 ? line.Trim().Substring(w[0].Length).Trim() : "";
        switch (w[0])
        {
            case "click": Press(rest); break;
            // When a guard fails, for example a non-numeric seconds value or a missing word, the
            // switch falls through to default and prints unknown command.
            case "hold" when w.Length == 3 && float.TryParse(w[2], out var s): Found(w[1], g => StartCoroutine(Hold(g, s))); break;
            case "type" when w.Length > 1: Found(w[1], g => g.GetComponent<InputField>().text = w.Length > 2 ? w[2] : ""); break;
            case "slider" when w.Length == 3 && float.TryParse(w[2], out var v): Found(w[1], g => g.GetComponent<Slider>().value = v); break;
            case "back": Input.PressKey(KeyCode.Escape); break;
            case "show": Found(rest, Show); break;
            // For example "shot 120" drags 120 pixels down from the ball's screen point.
            case "shot" when float.TryParse(rest, out var px): Ball(b => StartCoroutine(Shot(b, px))); break;
            case "touch": Contact(rest, "OnTriggerEnter"); break;
            case "leave": Contact(rest, "OnTriggerExit"); break;
            case "end":
                // Acts on the most recently added running server; "end" alone passes null, and any
                // other rest is passed through as given.
                var server = GameServerStandIn.running.LastOrDefault();
                if (server == null) Console.WriteLine("no game server is running");
                else server.EndGame(rest == "" ? null : rest);
                break;
            default: Console.WriteLine("unknown command: " + line.Trim()); break;
        }
    }

    static void Found(string path, Action<GameObject> act)
    {
        // An empty path counts as not found, and GameObject.Find returns only active objects.
        var g = path == "" ? null : GameObject.Find(path);
        if (g == null) Console.WriteLine("nothing active at " + path);
        else act(g);
    }

    static void Press(string path) => Found(path, g =>
    {
        // The first matching component wins: a Button that is not interactable is ignored without
        // a message, a Toggle flips, and the 3D menu button gets a click with null event data.
        if (g.GetComponent<Button>() is Button b) { if (b.interactable) b.onClick.Invoke(); }
        else if (g.GetComponent<Toggle>() is Toggle t) t.isOn = !t.isOn;
        else if (g.GetComponent<Menu3DButton>() is Menu3DButton m) m.OnPointerClick(null);
        else if (g.GetComponent<OnPointerUp>() is OnPointerUp u) u.PointerUp();
        else Console.WriteLine("nothing to press at " + path);
    });

    static IEnumerator Hold(GameObject g, float seconds)
    {
        g.SendMessage("OnMouseEnter");
        // Stops after the given seconds or as soon as the object is destroyed, because a destroyed
        // object tests false; OnMouseExit is sent only if it still exists.
        for (var end = Time.time + seconds; Time.time < end && g;)
        {
            g.SendMessage("OnMouseDrag");
            yield return null;
        }
        if (g) g.SendMessage("OnMouseExit");
    }

    // Each active text under the object, with its path below it.
    static void Show(GameObject g)
    {
        // The list holds g itself and its active descendants; for g's own text the path is empty
        // and g's name is printed, while a Text at Panel/Window/Title under Panel prints
        // "Window/Title: ...".
        foreach (var t in g.GetComponentsInChildren<Transform>())
        {
            var text = t.GetComponent<Text>()?.text ?? t.GetComponent<TextMesh>()?.text;
            if (text == null) continue;
            var path = "";
            for (var x = t; x != g.transform; x = x.parent) path = "/" + x.name + path;
            Console.WriteLine((path == "" ? g.name : path.Substring(1)) + ": " + text);
        }
    }

    static void Ball(Action<PlayerNetworkStats> act)
    {
        var me = PlayerReferences.localPlayer ? PlayerReferences.localPlayer.GetComponent<PlayerNetworkStats>() : null;
        if (me == null) Console.WriteLine("no ball: not in a level");
        else act(me);
    }

    // A press on the ball's screen point, a drag down, the release: a frame each.
    static IEnumerator Shot(PlayerNetworkStats me, float pixels)
    {
        var cam = me.GetComponent<PlayerNetworkSetup>().thisCamera.GetComponent<Camera>();
        // Example: ball at screen (400, 300) and "shot 120" press at (400, 300), move to (400,
        // 180), and release there.
        var p = (Vector2)cam.WorldToScreenPoint(me.ball.transform.position);
        Input.SetMouse(true, p);
        yield return null;
        Input.SetMouse(true, p - new Vector2(0, pixels));
        yield return null;
        Input.SetMouse(false, p - new Vector2(0, pixels));
    }

    // Physics reports a trigger contact to both sides, each with the other's collider.
    static void Contact(string name, string message) => Ball(me =>
    {
        // Takes the first active collider whose name or tag equals the argument; with several
        // matches, which one comes first depends on FindObjectsOfType.
        var trigger = FindObjectsOfType<Collider>().FirstOrDefault(c => c.name == name || c.CompareTag(name));
        if (trigger == null) { Console.WriteLine("nothing active named or tagged " + name); return; }
        trigger.SendMessage(message, me.ball.GetComponent<Collider>());
        me.ball.SendMessage(message, trigger);
    });
}
