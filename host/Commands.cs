/*
 * The player's (or operator's) hands and eyes: carries out one typed line against the live scene.
 * click <path> | type <path> <text or slider value> | key <KeyCode> | touch <phase> <x> <y> | wait <seconds> |
 * show [path] | quit. A path names game objects from a root down, joined by '/'; a part that names
 * no child picks the first child showing that text (a list's row, e.g. a friend's name).
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Parses one typed line into a command word and at most two more words, the last one keeping any
/// spaces, and carries it out against the live scene, writing every report and error to the writer
/// given at construction. Execute dispatches the command. Find walks a slash-joined path from the
/// scene's roots, matching each part by child name or else by the text a child's subtree shows.
/// Click and Type act on the found object inside EngineHost.Act, and Show prints the active
/// hierarchy as an indented tree with each object's visible state. The value Execute returns tells
/// the caller how long to wait before the next line.
/// </summary>
public class Commands
{
    private readonly TextWriter output;

    public Commands(TextWriter output)
    {
        this.output = output;
    }

    /// <summary>
    /// Returns the seconds to wait before the next line, or -1 for quit.
    /// </summary>
    public double Execute(string line)
    {
        // Splitting into at most three words keeps the rest of the line whole in the last one:
        // "type Chat/Input hello there" gives "type", "Chat/Input" and "hello there", and "touch
        // Began 100 200" leaves "100 200" for the touch case to split.
        var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        // A blank line does nothing and asks for no wait.
        if (words.Length == 0)
            return 0;
        try
        {
            // Every command except wait and quit falls through to return 0, so the next line
            // follows at once.
            switch (words[0])
            {
                case "click": EngineHost.Act(() => Click(Find(words[1]))); break;
                case "type":
                    EngineHost.Act(() => Type(Find(words[1]), words.Length > 2 ? words[2] : ""));
                    break;
                case "key": EngineHost.PressKey(Enum.Parse<KeyCode>(words[1], true)); break;
                case "touch":
                    // x and y come from the third word; "touch Began 5" leaves no second
                    // coordinate and "touch Began" no third word, and both throw
                    // IndexOutOfRangeException, which is caught below.
                    var xy = words[2].Split(' ');
                    // Exactly one touch is set, with only phase and position filled; the other
                    // Touch fields keep their defaults.
                    EngineHost.SetTouches(new[] { new Touch {
                        phase = Enum.Parse<TouchPhase>(words[1], true),
                        position = new Vector2(Number(xy[0]), Number(xy[1])) } });
                    break;
                // The number is parsed with the invariant culture, so "wait 0.5" returns half a
                // second whatever the machine's locale.
                case "wait": return Number(words[1]);
                case "show":
                    if (words.Length > 1) Show(Find(words[1]).transform, 0);
                    else foreach (var root in EngineHost.RootObjects.ToList()) Show(root.transform, 0);
                    break;
                case "quit": return -1;
                default: output.WriteLine("unknown command: " + words[0]); break;
            }
        }
        catch (Exception e) when (e is IndexOutOfRangeException || e is ArgumentException || e is NullReferenceException)
        {
            // A missing word (IndexOutOfRangeException) and an unknown path, enum name or disabled
            // target (ArgumentException) become a report line instead of leaving Execute; any
            // other exception, such as FormatException from an unreadable number, reaches the
            // caller.
            output.WriteLine("cannot " + line + ": " + e.Message);
        }
        return 0;
    }

    /// <summary>An InputField's text, or a Slider's value.</summary>
    private static void Type(GameObject target, string text)
    {
        // The Slider is checked first, so an object carrying both a Slider and an InputField gets
        // the number.
        var slider = target.GetComponent<Slider>();
        if (slider != null)
            slider.value = Number(text);
        else
            target.GetComponent<InputField>().text = text;
    }

    private static float Number(string text)
    {
        return float.Parse(text, CultureInfo.InvariantCulture);
    }

    public static GameObject Find(string path)
    {
        var names = path.Split('/');
        Transform found = null;
        // Only roots whose name equals the first part are tried, in RootObjects order; if the walk
        // fails under one, the next root of the same name is tried, and the first complete match
        // wins.
        foreach (var root in EngineHost.RootObjects.Where(o => o.name == names[0]))
        {
            found = root.transform;
            foreach (var name in names.Skip(1))
            {
                var parent = found;
                // An exact child name beats shown text; failing that, the first child in sibling
                // order whose own Text or any descendant's Text equals the part is taken, e.g. a
                // part "Ready" picks the row whose label reads Ready when no child is named so.
                found = parent.Find(name) ?? Enumerable.Range(0, parent.childCount).Select(parent.GetChild)
                    .FirstOrDefault(row => Shows(row, name));
                if (found == null) break;
            }
            if (found != null) break;
        }
        if (found == null)
            throw new ArgumentException("no object at " + path);
        return found.gameObject;
    }

    private static bool Shows(Transform node, string text)
    {
        // Checks the node first, then each child subtree depth first, inactive children included
        // since GetChild does not filter by active state; the comparison is exact and
        // case-sensitive.
        var label = node.GetComponent<Text>();
        if (label != null && label.text == text)
            return true;
        for (int i = 0; i < node.childCount; i++)
            if (Shows(node.GetChild(i), text))
                return true;
        return false;
    }

    /// <summary>A Button's onClick, flips a Toggle, or a lobby's 3D button (OnPointerUp); a disabled one refuses.</summary>
    public static void Click(GameObject target)
    {
        // The disabled check runs before any action, so a non-interactable Toggle or Button is
        // never changed or invoked.
        var selectable = target.GetComponent<Selectable>();
        if (selectable != null && !selectable.interactable)
            throw new ArgumentException(target.name + " is disabled");
        // Toggle is tried before OnPointerUp and Button, so an object carrying several of them
        // only flips.
        var toggle = target.GetComponent<Toggle>();
        if (toggle != null)
            toggle.isOn = !toggle.isOn;
        else if (target.GetComponent<OnPointerUp>() != null)
            target.GetComponent<OnPointerUp>().PointerUp();
        else
            target.GetComponent<Button>().onClick.Invoke();
    }

    private static string Html(Color32 c)
    {
        // Each channel becomes two hex digits and alpha is appended only below 255, so opaque red
        // prints "#FF0000" and fully transparent black "#00000000".
        return "#" + c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2") + (c.a < 255 ? c.a.ToString("X2") : "");
    }

    private void Show(Transform node, int depth)
    {
        var go = node.gameObject;
        // An inactive object is skipped with its whole subtree, so hidden panels do not appear at
        // all.
        if (!go.activeInHierarchy)
            return;
        string state = "";
        var text = go.GetComponent<Text>();
        if (text != null) state += " \"" + text.text + "\"";
        var graphic = go.GetComponent<Graphic>();
        // White, the Graphic default tint, is left out so only changed colours are printed.
        if (graphic != null && graphic.color != Color.white) state += " " + Html(graphic.color);
        // The Image's sprite is used when there is one, otherwise the SpriteRenderer's.
        var sprite = go.GetComponent<Image>()?.sprite ?? go.GetComponent<SpriteRenderer>()?.sprite;
        if (sprite != null) state += " <" + sprite.name + ">";
        var mesh = go.GetComponent<TextMesh>();
        if (mesh != null) state += " \"" + mesh.text + "\"";
        var field = go.GetComponent<InputField>();
        if (field != null) state += " [" + field.text + "]";
        var slider = go.GetComponent<Slider>();
        if (slider != null) state += " [" + slider.value.ToString(CultureInfo.InvariantCulture) + "]";
        var toggle = go.GetComponent<Toggle>();
        if (toggle != null) state += toggle.isOn ? " (on)" : " (off)";
        var button = go.GetComponent<Button>();
        if (button != null) state += button.interactable ? " <button>" : " <button disabled>";
        if (go.GetComponent<OnPointerUp>() != null) state += " <button>";
        // Each depth adds two spaces: a root "GUI" prints unindented and its child "Hud" under it
        // with two.
        output.WriteLine(new string(' ', depth * 2) + go.name + state);
        for (int i = 0; i < node.childCount; i++)
            Show(node.GetChild(i), depth + 1);
    }
}
