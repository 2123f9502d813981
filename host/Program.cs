/*
 * Drives the game without a player, from standard input. Main may first start a local server from
 * LOCAL_SERVER_DIR and pass its result to the game through PLAYER_LOCAL_SERVER. It then loads the
 * scene, and Boot runs frames until the game is ready and the UI is wired. After that each input
 * line is split on spaces and handed to Run, which steps frames, prints the screen or simulates
 * touches and presses. A failing command prints its message after "! " and the loop reads the next
 * line. Press and Drag find their targets by type name through OnScreen, and Press checks that a
 * finger could reach a control before invoking it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start: builds the main scene, boots the game and reads commands from standard input, one a
/// line (see README).
/// </summary>
public static class Program
{
    /// <summary>
    /// Cap on simulated boot time. Boot steps by EngineLoop.FRAME_TIME, so this also caps the frame
    /// count. When the cap is reached Boot returns without wiring the UI.
    /// </summary>
    const float BOOT_LIMIT_SECONDS = 30f;
    const float SWIPE_PIXELS = 200f;
    /// <summary>
    /// How many drag events Drag splits a move into. Each event carries an equal share of the
    /// offset, so a dx of 100 moves 25 pixels per event.
    /// </summary>
    const int DRAG_STEPS = 4;

    public static int Main(string[] args)
    {
        // The server starts only when this variable is set. Its result is stored before the scene
        // loads and boot runs.
        string serverDir = Environment.GetEnvironmentVariable("LOCAL_SERVER_DIR");
        if (!string.IsNullOrEmpty(serverDir))
        {
            Environment.SetEnvironmentVariable("PLAYER_LOCAL_SERVER", LocalServer.Start(serverDir));
        }
        Scene.Load();
        Boot();
        string line;
        // Reading stops at end of input or once the engine has quit, for example after a quit
        // command. Because HasQuit is tested first, no line is read after quitting.
        while (!EngineLoop.HasQuit && (line = Console.ReadLine()) != null)
        {
            // A missing argument, a bad number or a refused press only prints its message and does
            // not end the session.
            try
            {
                Run(line.Trim());
            }
            catch (Exception e)
            {
                Console.WriteLine("! " + e.Message);
            }
        }
        // Always exits with 0, however many commands failed.
        return 0;
    }

    /// <summary>Runs frames until the boot sequence has finished and the splash screen is gone.</summary>
    public static void Boot()
    {
        // Each pass adds one frame length, so the limit counts simulated time, not wall time.
        for (float t = 0f; t < BOOT_LIMIT_SECONDS; t += EngineLoop.FRAME_TIME)
        {
            EngineLoop.Frame();
            // Boot counts as done only when the game reports it has initialised and no splash
            // screen remains.
            if (Game.HasGameInitialised && EngineLoop.FindAll<UISplashScreen>(true).Count == 0)
            {
                // The UI is wired only here, after boot, and Press relies on that wiring to find
                // buttons by handler.
                Scene.WireUI();
                return;
            }
        }
    }

    public static void Run(string line)
    {
        // Empty pieces are dropped, so "press  A.B" with two spaces still gives ["press", "A.B"].
        string[] parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        // Blank lines and lines whose first word starts with # do nothing.
        if (parts.Length == 0 || parts[0].StartsWith("#"))
        {
            return;
        }
        switch (parts[0])
        {
            case "frames":
                // Stops early if the game quits partway; a count of 0 or less runs no frames.
                for (int i = int.Parse(parts[1]); i > 0 && !EngineLoop.HasQuit; i--)
                {
                    EngineLoop.Frame();
                }
                break;
            case "wait":
                // Numbers are parsed in invariant culture, so "0.5" reads the same whatever the
                // machine's locale.
                EngineLoop.Run(float.Parse(parts[1], CultureInfo.InvariantCulture));
                break;
            case "sleep":
                RunRealTime(float.Parse(parts[1], CultureInfo.InvariantCulture));
                break;
            case "screen":
                Console.Write(ScreenText());
                break;
            case "press":
                // Every word after the target is joined back with single spaces into one argument.
                // "press UIShop.Buy gold pack" gives the argument "gold pack"; with no extra words
                // the argument is null.
                Press(parts[1], parts.Length > 2 ? string.Join(" ", parts.Skip(2)) : null);
                // One frame after the press lets the click take effect before the next command.
                EngineLoop.Frame();
                break;
            case "tap":
                // A tap is a touch held for exactly one frame length.
                Hold(EngineLoop.FRAME_TIME);
                break;
            case "hold":
                Hold(float.Parse(parts[1], CultureInfo.InvariantCulture));
                break;
            case "swipe":
                Swipe(parts[1]);
                break;
            case "drag":
                Drag(parts[1], float.Parse(parts[2], CultureInfo.InvariantCulture), float.Parse(parts[3], CultureInfo.InvariantCulture));
                break;
            case "focus":
                EngineLoop.SetFocus(parts[1] == "on");
                EngineLoop.Frame();
                break;
            case "quit":
                Game.Instance.Quit();
                // Two seconds of frames after the quit request give the shutdown time to finish
                // before the next line is read.
                EngineLoop.Run(2f);
                break;
            default:
                // An unknown command only prints a message; it does not throw.
                Console.WriteLine("! unknown command: " + parts[0]);
                break;
        }
    }

    /// <summary>Runs frames paced to the clock, so replies from servers can arrive meanwhile.</summary>
    static void RunRealTime(float seconds)
    {
        System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        for (float t = 0f; t < seconds && !EngineLoop.HasQuit; t += EngineLoop.FRAME_TIME)
        {
            EngineLoop.Frame();
            // How far simulated time is ahead of the wall clock after this frame, in milliseconds.
            // With a 1/60 s frame, t + FRAME_TIME is about 16.7 ms after the first frame; if 5 ms
            // have passed, it sleeps about 11 ms. When frames run slow the value is negative, and
            // frames run back to back until the clock is caught up.
            int ahead = (int)((t + EngineLoop.FRAME_TIME) * 1000f - clock.ElapsedMilliseconds);
            if (ahead > 0)
            {
                System.Threading.Thread.Sleep(ahead);
            }
        }
    }

    static void Hold(float seconds)
    {
        // The touch stays down for the whole span, and one extra frame after release lets the
        // release be seen.
        Input.SetTouch(true);
        EngineLoop.Run(seconds);
        Input.SetTouch(false);
        EngineLoop.Frame();
    }

    /// <summary>
    /// The active screens and dialog, the text of their active Text and TextMeshPro children, the sprites of their
    /// active Images and their sliders' values; then the player's character and its shown sprites.
    /// </summary>
    public static string ScreenText()
    {
        StringBuilder sb = new StringBuilder();
        // Each UIScreen or UIDialog found gets a header line "[Type] name", with its children's
        // lines indented four spaces below it.
        foreach (MonoBehaviour screen in EngineLoop.FindAll<MonoBehaviour>().Where(c => c is UIScreen || c is UIDialog))
        {
            sb.Append("[").Append(screen.GetType().Name).Append("] ").AppendLine(screen.name);
            foreach (Graphic g in screen.GetComponentsInChildren<Graphic>())
            {
                // Text is checked before TextMeshPro, and an Image contributes its sprite name in
                // angle brackets. Other graphics, and images with no sprite or an unnamed one,
                // give null and are skipped.
                string text = g is Text t ? t.text : g is TMPro.TMP_Text tmp ? tmp.text : g is Image image && image.sprite != null && image.sprite.name.Length > 0 ? "<" + image.sprite.name + ">" : null;
                if (!string.IsNullOrEmpty(text))
                {
                    // Newlines are replaced by " / " so each element stays on one output line.
                    sb.Append("    ").Append(g.name).Append(": ").AppendLine(text.Replace("\n", " / "));
                }
            }
            foreach (Slider slider in screen.GetComponentsInChildren<Slider>())
            {
                // Slider values are written in invariant culture, as "name = 0.5".
                sb.Append("    ").Append(slider.name).Append(" = ").AppendLine(slider.value.ToString(CultureInfo.InvariantCulture));
            }
        }
        if (Game.Player != null && Game.Player.IsSpawned)
        {
            sb.Append("[Player] ").AppendLine(Game.Player.Template.Id);
            // Disabled renderers are left out. An enabled renderer with no named sprite still gets
            // a line with only its name.
            foreach (SpriteRenderer part in Game.Player.GetComponentsInChildren<SpriteRenderer>().Where(r => r.enabled))
            {
                sb.Append("    ").Append(part.name).AppendLine(part.sprite != null && part.sprite.name.Length > 0 ? ": <" + part.sprite.name + ">" : "");
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// As a finger would on the active component of that type under the ui: fires the onClick of its
    /// Button field, drags its Slider field to the argument, or presses the button that the scene
    /// wires to its handler (with that argument, for a button per value). Refuses a handler that no
    /// control calls, and a control that is hidden, not interactable (itself or its CanvasGroup) or
    /// behind the dialog.
    /// </summary>
    public static void Press(string target, string arg)
    {
        // The target is "Type.Member", split at the last dot: "UIShop.BuyButton" gives type
        // "UIShop" and member "BuyButton". With no dot, Substring(0, -1) throws.
        int dot = target.LastIndexOf('.');
        string member = target.Substring(dot + 1);
        List<Component> components = OnScreen(target.Substring(0, dot));
        // Only the first matching component is searched for fields; the others count only when
        // collecting wired buttons below.
        Component component = components[0];
        // DeclaredOnly returns each class's own fields, private ones included, so the loop climbs
        // the base types to find fields declared on parent classes.
        for (Type t = component.GetType(); t != null; t = t.BaseType)
        {
            const BindingFlags ALL = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            // Tries the member name as given, then the m_ form with a lowercase first letter, so
            // "Play" also tries "m_play".
            FieldInfo field = t.GetField(member, ALL) ?? t.GetField("m_" + char.ToLower(member[0]) + member.Substring(1), ALL);
            // A Button field is used first: its onClick fires directly, and the argument is
            // ignored.
            if (field != null && field.GetValue(component) is Button button)
            {
                RefuseIfUnreachable(target, button);
                button.onClick.Invoke();
                return;
            }
            // A Slider field needs an argument, and the slider's value is set to it. Setting
            // Slider.value clamps to the slider's range and raises its change event.
            if (field != null && arg != null && field.GetValue(component) is Slider slider)
            {
                RefuseIfUnreachable(target, slider);
                slider.value = float.Parse(arg, CultureInfo.InvariantCulture);
                return;
            }
        }
        // With no matching field, asks the scene for the buttons wired to the handler across all
        // matching components. The key is the member name alone, or "member arg" for a button per
        // value.
        List<Button> wired = components.SelectMany(c => Scene.WiredButtons(c, arg == null ? member : member + " " + arg)).ToList();
        if (wired.Count == 0)
        {
            throw new InvalidOperationException("can't press " + target + ": no control on the screen calls it");
        }
        // Prefers a shown and interactable button, then a shown one, then any. Falling back lets
        // the refusal say why the control can't be pressed instead of saying none exists.
        Button shown = wired.FirstOrDefault(b => b.gameObject.activeInHierarchy && b.interactable) ?? wired.FirstOrDefault(b => b.gameObject.activeInHierarchy) ?? wired[0];
        RefuseIfUnreachable(target, shown);
        shown.onClick.Invoke();
    }

    /// <summary>The active components of the type under the ui, which a finger can reach.</summary>
    static List<Component> OnScreen(string typeName)
    {
        // Takes the first type in the game's assembly with that short name; if two types share the
        // name, whichever is listed first is used.
        Type type = typeof(Game).Assembly.GetTypes().FirstOrDefault(t => t.Name == typeName);
        if (type == null)
        {
            throw new ArgumentException("no type " + typeName);
        }
        // Only components with a UI component among their parents count as on screen.
        List<Component> components = EngineLoop.FindAll<Component>().Where(c => type.IsInstanceOfType(c) && c.GetComponentInParent<UI>() != null).ToList();
        if (components.Count == 0)
        {
            throw new InvalidOperationException("no " + typeName + " on the screen");
        }
        return components;
    }

    static void RefuseIfUnreachable(string target, Selectable control)
    {
        // Hidden is tested before not interactable, so a control that is both reports "not shown".
        string refusal = !control.gameObject.activeInHierarchy ? "not shown" : !control.interactable ? "not interactable" : null;
        // Walks from the control to the root, stopping at the first CanvasGroup whose interactable
        // is off.
        for (Transform t = control.transform; t != null && refusal == null; t = t.parent)
        {
            CanvasGroup group = t.GetComponent<CanvasGroup>();
            refusal = group != null && !group.interactable ? "not interactable" : null;
        }
        // While a dialog is showing, only controls inside a UIDialog can be pressed.
        if (refusal == null && Game.UI.Dialog.IsShowingDialog() && control.GetComponentInParent<UIDialog>() == null)
        {
            refusal = "behind the dialog";
        }
        if (refusal != null)
        {
            throw new InvalidOperationException("can't press " + target + ": " + refusal);
        }
    }

    /// <summary>A touch that moves up, down, left or right between down and up, as a finger swipes.</summary>
    static void Swipe(string direction)
    {
        // The index picks the matching vector from the table on the next line, which lists the
        // directions in the same order.
        int i = Array.IndexOf(new[] { "up", "down", "left", "right" }, direction);
        if (i < 0)
        {
            throw new ArgumentException("swipe up|down|left|right");
        }
        Vector2 start = Input.mousePosition;
        // Screen y grows upward, so "up" adds to y: from (100, 100) a swipe up ends at (100, 300).
        Vector2 end = start + new[] { new Vector2(0f, 1f), new Vector2(0f, -1f), new Vector2(-1f, 0f), new Vector2(1f, 0f) }[i] * SWIPE_PIXELS;
        // Down at the start for one frame, moved to the end for one frame, then released at the
        // end for one frame.
        Input.SetTouch(true, start);
        EngineLoop.Frame();
        Input.SetTouch(true, end);
        EngineLoop.Frame();
        Input.SetTouch(false, end);
        EngineLoop.Frame();
        // Moves the pointer back to the start with the touch up, so the next command starts from
        // the same place.
        Input.SetTouch(false, start);
    }

    /// <summary>Begin, move and end drag events to the component, over dx, dy screen pixels.</summary>
    static void Drag(string typeName, float dx, float dy)
    {
        // Uses the first matching component, which must implement the begin, drag and end handler
        // interfaces, or the casts below throw.
        Component component = OnScreen(typeName)[0];
        Vector2 start = Input.mousePosition;
        // A dx of 100 and a dy of 0 give steps of (25, 0).
        Vector2 step = new Vector2(dx, dy) / DRAG_STEPS;
        ((UnityEngine.EventSystems.IBeginDragHandler)component).OnBeginDrag(new UnityEngine.EventSystems.PointerEventData { position = start });
        // Event i lands at start + step * i, so the last one is exactly at start + (dx, dy); each
        // event carries one step as its delta and is followed by a frame.
        for (int i = 1; i <= DRAG_STEPS; i++)
        {
            ((UnityEngine.EventSystems.IDragHandler)component).OnDrag(new UnityEngine.EventSystems.PointerEventData { position = start + step * i, delta = step });
            EngineLoop.Frame();
        }
        ((UnityEngine.EventSystems.IEndDragHandler)component).OnEndDrag(new UnityEngine.EventSystems.PointerEventData { position = start + step * DRAG_STEPS });
        EngineLoop.Frame();
    }
}
