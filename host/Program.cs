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
    const float BOOT_LIMIT_SECONDS = 30f;

    public static int Main(string[] args)
    {
        string serverDir = Environment.GetEnvironmentVariable("LOCAL_SERVER_DIR");
        if (!string.IsNullOrEmpty(serverDir))
        {
            Environment.SetEnvironmentVariable("PLAYER_LOCAL_SERVER", LocalServer.Start(serverDir));
        }
        Scene.Load();
        Boot();
        string line;
        while (!EngineLoop.HasQuit && (line = Console.ReadLine()) != null)
        {
            try
            {
                Run(line.Trim());
            }
            catch (Exception e)
            {
                Console.WriteLine("! " + e.Message);
            }
        }
        return 0;
    }

    /// <summary>Runs frames until the boot sequence has finished and the splash screen is gone.</summary>
    public static void Boot()
    {
        for (float t = 0f; t < BOOT_LIMIT_SECONDS; t += EngineLoop.FRAME_TIME)
        {
            EngineLoop.Frame();
            if (Game.HasGameInitialised && EngineLoop.FindAll<UISplashScreen>(true).Count == 0)
            {
                Scene.WireUI();
                return;
            }
        }
    }

    public static void Run(string line)
    {
        string[] parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0 || parts[0].StartsWith("#"))
        {
            return;
        }
        switch (parts[0])
        {
            case "frames":
                for (int i = int.Parse(parts[1]); i > 0 && !EngineLoop.HasQuit; i--)
                {
                    EngineLoop.Frame();
                }
                break;
            case "wait":
                EngineLoop.Run(float.Parse(parts[1], CultureInfo.InvariantCulture));
                break;
            case "sleep":
                RunRealTime(float.Parse(parts[1], CultureInfo.InvariantCulture));
                break;
            case "screen":
                Console.Write(ScreenText());
                break;
            case "press":
                Press(parts[1], parts.Length > 2 ? string.Join(" ", parts.Skip(2)) : null);
                EngineLoop.Frame();
                break;
            case "tap":
                Hold(EngineLoop.FRAME_TIME);
                break;
            case "hold":
                Hold(float.Parse(parts[1], CultureInfo.InvariantCulture));
                break;
            case "focus":
                EngineLoop.SetFocus(parts[1] == "on");
                EngineLoop.Frame();
                break;
            case "quit":
                Game.Instance.Quit();
                EngineLoop.Run(2f);
                break;
            default:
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
            int ahead = (int)((t + EngineLoop.FRAME_TIME) * 1000f - clock.ElapsedMilliseconds);
            if (ahead > 0)
            {
                System.Threading.Thread.Sleep(ahead);
            }
        }
    }

    static void Hold(float seconds)
    {
        Input.SetTouch(true);
        EngineLoop.Run(seconds);
        Input.SetTouch(false);
        EngineLoop.Frame();
    }

    /// <summary>
    /// The active screens and dialog, the text of their active Text and TextMeshPro children, the sprites of their
    /// active Images and their sliders' values.
    /// </summary>
    public static string ScreenText()
    {
        StringBuilder sb = new StringBuilder();
        foreach (MonoBehaviour screen in EngineLoop.FindAll<MonoBehaviour>().Where(c => c is UIScreen || c is UIDialog))
        {
            sb.Append("[").Append(screen.GetType().Name).Append("] ").AppendLine(screen.name);
            foreach (Graphic g in screen.GetComponentsInChildren<Graphic>())
            {
                string text = g is Text t ? t.text : g is TMPro.TMP_Text tmp ? tmp.text : g is Image image && image.sprite != null && image.sprite.name.Length > 0 ? "<" + image.sprite.name + ">" : null;
                if (!string.IsNullOrEmpty(text))
                {
                    sb.Append("    ").Append(g.name).Append(": ").AppendLine(text.Replace("\n", " / "));
                }
            }
            foreach (Slider slider in screen.GetComponentsInChildren<Slider>())
            {
                sb.Append("    ").Append(slider.name).Append(" = ").AppendLine(slider.value.ToString(CultureInfo.InvariantCulture));
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// On the active component of the type, fires the onClick of its Button field, sets its Slider
    /// field to the argument (a drag), or else calls its handler method with the argument, as the
    /// button a prefab wires to it would.
    /// </summary>
    public static void Press(string target, string arg)
    {
        int dot = target.LastIndexOf('.');
        string typeName = target.Substring(0, dot);
        string member = target.Substring(dot + 1);
        Type type = typeof(Game).Assembly.GetTypes().FirstOrDefault(t => t.Name == typeName);
        if (type == null)
        {
            throw new ArgumentException("no type " + typeName);
        }
        Component component = EngineLoop.FindAll<Component>().FirstOrDefault(c => type.IsInstanceOfType(c));
        if (component == null)
        {
            throw new ArgumentException("no active " + typeName);
        }
        const BindingFlags ALL = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        for (Type t = type; t != null; t = t.BaseType)
        {
            FieldInfo field = t.GetField(member, ALL | BindingFlags.DeclaredOnly) ?? t.GetField("m_" + char.ToLower(member[0]) + member.Substring(1), ALL | BindingFlags.DeclaredOnly);
            if (field != null && field.GetValue(component) is Button button)
            {
                button.onClick.Invoke();
                return;
            }
            if (field != null && arg != null && field.GetValue(component) is Slider slider)
            {
                slider.value = float.Parse(arg, CultureInfo.InvariantCulture);
                return;
            }
        }
        MethodInfo method = type.GetMethods(ALL).FirstOrDefault(m => m.Name == member && m.GetParameters().Length == (arg == null ? 0 : 1))
            ?? type.GetMethods(ALL).FirstOrDefault(m => m.Name == member);
        if (method == null)
        {
            throw new ArgumentException("no button or handler " + target);
        }
        ParameterInfo[] parameters = method.GetParameters();
        object[] values = new object[parameters.Length];
        for (int i = 0; i < parameters.Length; i++)
        {
            values[i] = i == 0 && arg != null ? Parse(arg, parameters[0].ParameterType) : (parameters[i].HasDefaultValue ? parameters[i].DefaultValue : null);
        }
        method.Invoke(component, values);
    }

    static object Parse(string arg, Type type)
    {
        if (type.IsEnum)
        {
            return Enum.Parse(type, arg);
        }
        return type == typeof(string) ? arg : Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);
    }
}
