// Stand-in for the Unity player: does Unity's part of running frames, delivering input from script steps and showing the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public class Host
{
    /// <summary>
    /// Script durations become whole frames at this rate, and every Frame passes 1/60 of a second
    /// to PlayerLoop.Frame, so time in a run does not depend on the real clock.
    /// </summary>
    public const int FramesPerSecond = 60;

    readonly TextWriter output;

    public bool Quit { get; private set; }

    public Host(TextWriter output)
    {
        this.output = output;
        // Clip starts are printed to the same writer as Show, so "♪" lines and screen lines come
        // out in the order they happened.
        AudioSource.speaker = output;
    }

    // Steps until the input ends or the game quits; then the window closes.
    public void Run(TextReader input)
    {
        string line;
        while (!Quit && (line = input.ReadLine()) != null) Step(line);
        // Reached also when the input simply runs out, so scripts get OnApplicationQuit even if no
        // step ever asks to quit.
        Close();
    }

    public void Close()
    {
        // The Quit flag makes Close run once: Frame calls it after Application.Quit, and Run calls
        // it again at the end.
        if (Quit) return;
        Quit = true;
        PlayerLoop.Broadcast("OnApplicationQuit");
    }

    public void Step(string line)
    {
        // Runs of spaces are ignored and a blank line does nothing; the first word picks the step.
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        // The text after the command word with its inner spacing kept, for "type": "type  hi
        // there" gives "hi  there".
        string rest = line.Trim().Substring(words[0].Length).Trim();
        switch (words[0])
        {
            case "wait":
                // Seconds round to frames: "wait 0.5" runs 30 empty frames, "wait 0.001" runs
                // none.
                Frames(Seconds(words[1]));
                break;
            case "press":
                // One frame with the keys both held and down, then one empty frame so scripts see
                // them released.
                Frame(Keys(words.Skip(1)), true);
                Frames(1);
                break;
            case "hold":
                // The last word is the duration and every earlier word a key; "hold W 1" holds W
                // for 60 frames and reports it down on the first only, and a duration that rounds
                // to 0 runs no frame at all.
                KeyCode[] keys = Keys(words.Skip(1).SkipLast(1));
                int count = Seconds(words[^1]);
                for (int i = 0; i < count; i++) Frame(keys, i == 0);
                break;
            case "mouse":
                // The axes last for exactly one frame and are cleared after it, so GetAxis reads 0
                // again; the scroll value is optional and defaults to 0.
                Input.mouseAxes["Mouse X"] = Number(words[1]);
                Input.mouseAxes["Mouse Y"] = Number(words[2]);
                Input.mouseAxes["Mouse ScrollWheel"] = words.Length > 3 ? Number(words[3]) : 0f;
                Frames(1);
                Input.mouseAxes.Clear();
                break;
            case "type":
                // Sets the first focused, active InputField without running a frame; if none is
                // focused the text is dropped.
                InputField field = UnityEngine.Object.FindObjectsOfType<InputField>().FirstOrDefault(f => f.focused && f.IsActive());
                if (field != null) field.text = rest;
                break;
            case "touch":
                Touch(words);
                break;
            case "click":
                // Words after the target are joined with single spaces into one argument, so
                // "click Console.Run a  b" passes "a b".
                Click(words[1], words.Length > 2 ? string.Join(' ', words.Skip(2)) : null);
                Frames(1);
                break;
            case "show":
                Show();
                break;
            case "pause":
                // Pause and resume go out back to back, with no frame between them.
                PlayerLoop.Broadcast("OnApplicationPause", true);
                PlayerLoop.Broadcast("OnApplicationPause", false);
                break;
            default:
                // An unknown step is reported on standard error and the run goes on.
                Console.Error.WriteLine("Unknown step: " + line);
                break;
        }
    }

    public void Frames(int count)
    {
        for (int i = 0; i < count; i++) Frame(new KeyCode[0], false);
    }

    // One frame with the given keys held (and, on their first frame, down).
    void Frame(KeyCode[] keys, bool firstFrame)
    {
        if (Quit) return;
        // Fresh sets are given each frame and cleared after it, so keys never carry into the next
        // frame or into a click's handler.
        Input.held = keys.ToHashSet();
        Input.down = firstFrame ? keys.ToHashSet() : new HashSet<KeyCode>();
        PlayerLoop.Frame(1f / FramesPerSecond);
        Input.held.Clear();
        Input.down.Clear();
        // A quit asked for by a script takes effect only after the whole frame has run.
        if (Application.quitRequested) Close();
    }

    // Fingers at the given points: Began, then Stationary, then Ended.
    void Touch(string[] words)
    {
        // Every word but the last is an "x,y" point; each point becomes a finger whose id is its
        // place in the list.
        Vector2[] points = words.Skip(1).SkipLast(1).Select(p => p.Split(',')).Select(p => new Vector2(Number(p[0]), Number(p[1]))).ToArray();
        // Runs count + 1 frames: "touch 100,200 0.5" gives Began, 29 Stationary frames, then Ended
        // on frame 31; a duration rounding to 0 still gives Began then Ended.
        int count = Math.Max(1, Seconds(words[^1]));
        for (int i = 0; i <= count; i++)
        {
            TouchPhase phase = i == 0 ? TouchPhase.Began : i == count ? TouchPhase.Ended : TouchPhase.Stationary;
            Input.fingers = points.Select((p, id) => new Touch { fingerId = id, position = p, phase = phase }).ToArray();
            Frames(1);
        }
        // After the release frame no fingers remain, so Input.touches is empty.
        Input.fingers = new Touch[0];
    }

    // What a UI button does: calls a public method of a component on the named object.
    void Click(string target, string argument)
    {
        string[] parts = target.Split('.');
        // Find sees active objects only, so an object under an inactive parent cannot be clicked;
        // ?. turns a missing object into a null result.
        GameObject gameObject = GameObject.Find(parts[0]);
        // Takes the first public instance method, inherited ones included, on a live component in
        // component order, whose name matches and which takes no parameter without an argument and
        // exactly one with it.
        var found = gameObject?.components.Where(c => !c.destroyed)
            .SelectMany(c => c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public).Select(m => (c, m)))
            .FirstOrDefault(cm => cm.m.Name == parts[1] && cm.m.GetParameters().Length == (argument == null ? 0 : 1));
        if (found?.m == null)
        {
            Console.Error.WriteLine("Nothing to click: " + target);
            return;
        }
        // An int parameter gets the argument parsed with the invariant culture; any other
        // parameter gets the raw string.
        object[] arguments = argument == null ? new object[0]
            : new[] { found.Value.m.GetParameters()[0].ParameterType == typeof(int) ? int.Parse(argument, CultureInfo.InvariantCulture) : (object)argument };
        try
        {
            found.Value.m.Invoke(found.Value.c, arguments);
        }
        catch (TargetInvocationException e)
        {
            // As in Unity, an exception in a button's handler is logged and the game goes on.
            Debug.LogError(e.InnerException);
        }
    }

    // Each non-empty line of each active Text, as "ObjectName: line".
    public void Show()
    {
        // Only components on active objects are found, and disabled Text is skipped; lines print
        // under the object's name in the order FindObjectsOfType returns them.
        foreach (Text text in UnityEngine.Object.FindObjectsOfType<Text>().Where(t => t.enabled))
        {
            foreach (string line in text.text.Split('\n').Where(l => l.Length > 0)) output.WriteLine(text.name + ": " + line);
        }
    }

    /// <summary>
    /// Key names are matched ignoring case, so "w" and "W" both give KeyCode.W.
    /// </summary>
    static KeyCode[] Keys(IEnumerable<string> names) => names.Select(n => Enum.Parse<KeyCode>(n, true)).ToArray();

    /// <summary>
    /// Invariant culture, so "0.5" reads the same in every locale.
    /// </summary>
    static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    /// <summary>
    /// Rounds to the nearest frame: "1.5" gives 90 and "0.01" gives 1 (0.6 rounded).
    /// </summary>
    static int Seconds(string text) => (int)Math.Round(Number(text) * FramesPerSecond);
}
