// The start: does Unity's part for the app. It builds and loads the scene, runs frames at about 60 a
// second in real time and passes the phone's input, read from standard input one command a line.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Drives the built scene from text commands. Main reads --api and --data, builds and loads the
/// scene, and starts a reader thread that queues each line of standard input. The main loop runs a
/// queued command when there is one and otherwise steps an idle frame. Run turns a command into an
/// iterator from Command and steps one frame per yield, so waits, swipes and pinches play out over
/// real frames. Find and Screen walk only active objects under the canvas: the first to locate a
/// button, slider or field by name, the second to print the visible UI.
/// </summary>
public class Driver
{
    readonly AppScene scene;
    readonly Stopwatch frameClock = Stopwatch.StartNew();

    public Driver(AppScene scene) { this.scene = scene; }

    /// <summary>One frame, at most 60 a second.</summary>
    public void Frame()
    {
        // Tops the frame up to 16 ms since the last restart. If 5 ms have passed it sleeps 11; if
        // 20 ms have passed it does not sleep.
        int wait = 16 - (int)frameClock.ElapsedMilliseconds;
        if (wait > 0) Thread.Sleep(wait);
        // The clock restarts after the sleep and before Step, so the next frame counts the step's
        // own time.
        frameClock.Restart();
        EngineHost.Step();
    }

    /// <summary>Runs one command, stepping frames until it is done. Returns false for quit.</summary>
    public bool Run(string line)
    {
        string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        if (words[0] == "quit") return false;
        // Command is lazy: nothing in it runs until the first MoveNext. Each yield then becomes
        // exactly one Frame.
        IEnumerator frames = Command(words);
        try
        {
            while (frames.MoveNext()) Frame();
        }
        catch (FormatException)
        {
            // A non-number argument ends the command and prints its form. For example, "wait x"
            // prints "wait S". For a command not in Forms, Find gives null and an empty line is
            // printed.
            Console.WriteLine(Array.Find(Forms, form => form.StartsWith(words[0] + " ")));
        }
        return true;
    }

    /// <summary>The forms of the commands that take numbers, printed when a word stands where a number belongs.</summary>
    static readonly string[] Forms = { "wait S", "swipe X1 Y1 X2 Y2", "pinch X Y FROM TO [DEG]", "slide NAME VALUE", "location LAT LNG" };

    static float Number(string word) { return float.Parse(word, CultureInfo.InvariantCulture); }

    IEnumerator Command(string[] w)
    {
        switch (w[0])
        {
            case "wait":
                // The seconds are re-parsed on each pass, and each pass steps one frame until that
                // much real time has passed. "wait 0" steps no frame at all.
                for (var clock = Stopwatch.StartNew(); clock.Elapsed.TotalSeconds < Number(w[1]);) yield return null;
                break;
            case "tap":
                // The rest of the words are joined back together, so button and booth names may
                // contain spaces.
                Tap(string.Join(" ", w, 1, w.Length - 1));
                yield return null;
                break;
            case "swipe":
                // A spread of 0 at both ends makes Fingers use a single touch, dragged from the
                // first point to the second.
                IEnumerator swipe = Fingers(new Vector2(Number(w[1]), Number(w[2])), new Vector2(Number(w[3]), Number(w[4])), 0, 0, 0);
                while (swipe.MoveNext()) yield return null;
                break;
            case "pinch":
                var centre = new Vector2(Number(w[1]), Number(w[2]));
                // The degrees are optional and default to 0.
                IEnumerator pinch = Fingers(centre, centre, Number(w[3]), Number(w[4]), w.Length > 5 ? Number(w[5]) : 0);
                while (pinch.MoveNext()) yield return null;
                break;
            case "type":
                // The name is the single word after "type", and the rest of the line is the text.
                var field = Find<InputField>(scene.canvas, w[1]);
                if (field == null) Console.WriteLine("no active input field " + w[1]);
                else field.text = string.Join(" ", w, 2, w.Length - 2);
                yield return null;
                break;
            case "slide":
                // The value is parsed before the lookup, so a bad number prints the form even when
                // the slider is missing.
                float value = Number(w[2]);
                var slider = Find<Slider>(scene.canvas, w[1]);
                if (slider == null) Console.WriteLine("no active slider " + w[1]);
                else if (!slider.interactable) Console.WriteLine(w[1] + " is not interactable");
                else slider.value = value;
                yield return null;
                break;
            case "location":
                EngineHost.latitude = Number(w[1]);
                EngineHost.longitude = Number(w[2]);
                yield return null;
                break;
            case "key":
                // Only escape is recognised; any other key still steps one frame.
                if (w[1] == "escape") EngineHost.keysDown.Add(KeyCode.Escape);
                yield return null;
                break;
            case "pause":
            case "resume":
                EngineHost.SendApplicationPause(w[0] == "pause");
                yield return null;
                break;
            case "screen":
                // Printing yields nothing, so this command steps no frame.
                Console.Write(Screen());
                break;
            default:
                Console.WriteLine("unknown command: " + string.Join(" ", w));
                break;
        }
    }

    /// <summary>
    /// One finger from one point to the other (spread 0), or two fingers around a moving centre
    /// going from one spread to the other and turning by degrees, over 12 frames; then lifted.
    /// </summary>
    static IEnumerator Fingers(Vector2 from, Vector2 to, float spreadFrom, float spreadTo, float degrees)
    {
        // i runs from 0 to 12, giving 13 frames of touches and then one empty frame that lifts the
        // fingers. For pinch 540 960 200 400 90, frame 6 has half = 150 and turn = 45°, which puts
        // the fingers near (434, 854) and (646, 1066).
        const int steps = 12;
        for (int i = 0; i <= steps; i++)
        {
            float t = (float)i / steps;
            Vector2 centre = Vector2.Lerp(from, to, t);
            float half = Mathf.Lerp(spreadFrom, spreadTo, t) * 0.5f;
            float turn = degrees * t * Mathf.Deg2Rad;
            Vector2 arm = new Vector2(Mathf.Cos(turn), Mathf.Sin(turn)) * half;
            EngineHost.touches.Clear();
            // Only the first frame is Began; lifting happens by clearing the touches, not through
            // an Ended phase.
            TouchPhase phase = i == 0 ? TouchPhase.Began : TouchPhase.Moved;
            if (spreadFrom == 0 && spreadTo == 0)
            {
                EngineHost.touches.Add(new Touch(0, centre, phase));
            }
            else
            {
                EngineHost.touches.Add(new Touch(0, centre - arm, phase));
                EngineHost.touches.Add(new Touch(1, centre + arm, phase));
            }
            yield return null;
        }
        EngineHost.touches.Clear();
        yield return null;
    }

    /// <summary>The active component of that object's name, or the pin's of that booth.</summary>
    static T Find<T>(Transform t, string name) where T : Component
    {
        // An inactive object hides its whole subtree from the search.
        if (!t.gameObject.activeInHierarchy) return null;
        var pin = t.GetComponent<PinAnimatorController>();
        var component = t.GetComponent<T>();
        // An object matches by its own name or, for a pin with data, by its booth's name. The
        // search is depth-first in child order and returns the first match.
        if (component != null && (t.name == name || (pin != null && pin.data != null && pin.data.name == name))) return component;
        for (int i = 0; i < t.childCount; i++)
        {
            T found = Find<T>(t.GetChild(i), name);
            if (found != null) return found;
        }
        return null;
    }

    void Tap(string name)
    {
        Button button = Find<Button>(scene.canvas, name);
        if (button == null) Console.WriteLine("no active button " + name);
        else if (!button.interactable) Console.WriteLine(name + " is not interactable");
        else
        {
            // As Unity's event system does, an exception from the handler is logged and the app goes on.
            try { button.onClick.Invoke(); }
            catch (Exception e) { Console.WriteLine(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace); }
        }
    }

    /// <summary>The active UI, one object a line: places, texts, slider values, image sprites, fills and colours, toggles and buttons.</summary>
    public string Screen()
    {
        var text = new StringBuilder();
        double lng, lat;
        // GetPosition returns longitude then latitude, but the line prints latitude first.
        scene.map.GetPosition(out lng, out lat);
        text.AppendFormat(CultureInfo.InvariantCulture, "Map {0:F5} {1:F5} zoom {2}\n", lat, lng, scene.map.zoom);
        Describe(scene.canvas, 0, text);
        return text.ToString();
    }

    static string Hex(Color c)
    {
        // Each channel is scaled to 255 and truncated, so 0.5 becomes 127 ("7F").
        return "#" + ((int)(c.r * 255)).ToString("X2") + ((int)(c.g * 255)).ToString("X2") + ((int)(c.b * 255)).ToString("X2") + ((int)(c.a * 255)).ToString("X2");
    }

    static string Numbers(params float[] values)
    {
        // Rounded first, so that -0.001 prints as 0.
        return string.Join(",", Array.ConvertAll(values, v => ((float)Math.Round(v, 2) + 0f).ToString("0.##", CultureInfo.InvariantCulture)));
    }

    /// <summary>The local place (x,y, and z when not 0), the scale when not 1 and the turn (Euler angles) when not 0.</summary>
    static string Place(Transform t)
    {
        Vector3 place = t.localPosition, scale = t.localScale, turn = t.localEulerAngles;
        string z = Numbers(place.z), scaleText = Numbers(scale.x, scale.y, scale.z), turnText = Numbers(turn.x, turn.y, turn.z);
        // Only differences from the defaults are printed. RouteView's scale, for example, shows as
        // "scale 1.88,1.88,1.88".
        return " at " + Numbers(place.x, place.y) + (z != "0" ? "," + z : "")
            + (scaleText != "1,1,1" ? " scale " + scaleText : "") + (turnText != "0,0,0" ? " turn " + turnText : "");
    }

    static string SpriteName(Image image) { return image.sprite != null ? image.sprite.name : "-"; }

    static void Describe(Transform t, int depth, StringBuilder text)
    {
        if (!t.gameObject.activeInHierarchy) return;
        var line = new StringBuilder(new string(' ', depth * 2) + t.name);
        var pin = t.GetComponent<PinAnimatorController>();
        if (pin != null && pin.data != null)
        {
            // A pin prints as a single line with its booth's votes, ring fills and colours, and
            // icon sprites. Its children are not listed.
            line.AppendFormat(CultureInfo.InvariantCulture, " booth \"{0}\" donald {1} ({2:F2} {3}) hillary {4} ({5:F2} {6}) faces {7} {8}",
                pin.data.name, pin.data.donaldVotes, pin.donaldVotesRing.fillAmount, Hex(pin.donaldVotesRing.color),
                pin.data.hillaryVotes, pin.hillaryVotesRing.fillAmount, Hex(pin.hillaryVotesRing.color), SpriteName(pin.donaldIcon), SpriteName(pin.hillaryIcon));
            text.AppendLine(line.Append(Place(t)).ToString());
            return;
        }
        var label = t.GetComponent<Text>();
        // Newlines are escaped so that each object stays on one output line.
        if (label != null) line.Append(" \"" + label.text.Replace("\n", "\\n") + "\"");
        var image = t.GetComponent<Image>();
        // The fill is shown only when below 1.
        if (image != null) line.Append(" " + Hex(image.color) + (image.fillAmount < 1 ? " fill " + image.fillAmount.ToString("F2", CultureInfo.InvariantCulture) : "") + (image.sprite != null ? " sprite " + image.sprite.name : ""));
        var slider = t.GetComponent<Slider>();
        if (slider != null) line.Append(" value " + slider.value.ToString("0.##", CultureInfo.InvariantCulture) + "/" + slider.maxValue.ToString("0.##", CultureInfo.InvariantCulture));
        var toggle = t.GetComponent<Toggle>();
        if (toggle != null) line.Append(toggle.isOn ? " [on]" : " [off]");
        var input = t.GetComponent<InputField>();
        if (input != null) line.Append(" input \"" + input.text + "\"");
        var button = t.GetComponent<Button>();
        if (button != null) line.Append(button.interactable ? " [button]" : " [button disabled]");
        text.AppendLine(line.Append(Place(t)).ToString());
        // Children are indented two spaces deeper per level, in child order.
        for (int i = 0; i < t.childCount; i++) Describe(t.GetChild(i), depth + 1, text);
    }
}

public static class Program
{
    public static void Main(string[] args)
    {
        int api = 24;
        string data = null;
        // Arguments are read in pairs. Unknown keys are skipped and a trailing single argument is
        // ignored.
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--api") api = int.Parse(args[i + 1]);
            else if (args[i] == "--data") data = System.IO.Path.GetFullPath(args[i + 1]);
        }
        // The phone's values are set before the scene is built and loaded, so they are in place
        // before Load wakes any script.
        AppScene.SetPhone(api, data);
        AppScene scene = AppScene.Build();
        var driver = new Driver(scene);
        scene.Load();

        var lines = new BlockingCollection<string>();
        // ReadLine blocks, so reading runs on its own thread while the main loop keeps stepping
        // frames. At end of input it queues "quit" so that the loop ends.
        var reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            lines.Add("quit");
        });
        // As a background thread it does not keep the process alive after Main returns.
        reader.IsBackground = true;
        reader.Start();

        while (true)
        {
            string line;
            // A queued command always runs before idle frames; while the queue is empty, frames
            // keep running.
            if (lines.TryTake(out line))
            {
                if (!driver.Run(line)) break;
            }
            else
            {
                driver.Frame();
            }
        }
    }
}
