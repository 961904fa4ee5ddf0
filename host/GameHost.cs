// The Unity player's part, and no more: builds each scene the game loads by name (an object
// named GameSceneManager carrying the scene's controller), runs the frame loop and plays the
// player's commands: wait, click, swipe, back, show.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Each instance resets Engine with its seed and builds the Intro scene when constructed; after
/// that every command line runs against the scene Engine holds, and the given TextWriter receives
/// both this class's messages and Engine's.
/// </summary>
public sealed class GameHost
{
    /// <summary>
    /// Scene names the host can build, each with the controller type put on that scene's
    /// GameSceneManager; a name missing here still sets Engine.SceneName but gets no object.
    /// </summary>
    static readonly Dictionary<string, Type> controllers = new Dictionary<string, Type>
    {
        { "Intro", typeof(Intro) },
        { "Main", typeof(Main) },
        { "StoryMode", typeof(StoryModeScene) },
        { "InfiniteMode", typeof(InfiniteModeScene) },
        { "TimeAttackMode", typeof(TimeAttackModeScene) },
    };

    readonly TextWriter output;

    public GameHost(TextWriter output, int seed = 0)
    {
        this.output = output;
        Engine.Reset(seed);
        Engine.Out = output;
        Engine.SceneBuilder = BuildScene;
        BuildScene("Intro");
    }

    void BuildScene(string name)
    {
        output.WriteLine("scene " + name);
        Engine.SceneName = name;
        if (!controllers.TryGetValue(name, out Type controller))
        {
            output.WriteLine("no scene named " + name);
            return;
        }
        Engine.AttachByHost(new GameObject("GameSceneManager"), controller);
    }

    public void Run(TextReader commands)
    {
        // Reads until ReadLine returns null at end of input; PlayerPrefs are saved only after the
        // last line, so an exception from a command leaves them unsaved.
        string line;
        while ((line = commands.ReadLine()) != null) Execute(line);
        PlayerPrefs.Save();
    }

    public void Execute(string line)
    {
        // At most three words: the command, its target and the rest kept whole, e.g. "click
        // Shop.Buy 3 OK" gives "click", "Shop.Buy" and "3 OK"; wait, click and swipe with no
        // second word throw IndexOutOfRangeException.
        string[] words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#")) return;
        switch (words[0])
        {
            // The invariant culture makes "0.5" mean half a second on any locale.
            case "wait": Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture)); break;
            case "click": Click(words[1], words.Length > 2 ? words[2] : null); break;
            case "swipe": Swipe(words[1]); break;
            case "back": Input.Press(); Engine.Step(); break;
            case "show": output.Write(Engine.Show()); break;
            default: output.WriteLine("unknown command: " + line); break;
        }
    }

    /// <summary>
    /// target is split at its last dot, so everything before the final dot is taken as the type's
    /// short name.
    /// </summary>
    void Click(string target, string words)
    {
        int dot = target.LastIndexOf('.');
        if (dot < 0) { output.WriteLine("click not understood: " + target + " names no method"); return; }
        string typeName = target.Substring(0, dot), methodName = target.Substring(dot + 1);
        // Takes the last script in Engine.Scripts of that type name whose object is active in the
        // hierarchy, else the last one of that name at all.
        MonoBehaviour script = Engine.Scripts.LastOrDefault(s => s.GetType().Name == typeName && s.gameObject.activeInHierarchy)
            ?? Engine.Scripts.LastOrDefault(s => s.GetType().Name == typeName);
        if (script == null) { output.WriteLine("no " + typeName + " to click"); return; }
        string[] rest = words == null ? new string[0] : words.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        // When no words follow, a method callable without an argument sorts first; when words
        // follow, one with a required parameter does; ties keep GetMethods order.
        MethodInfo method = script.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
            .Where(m => m.Name == methodName && m.GetParameters().Length <= 1)
            .OrderBy(m => (rest.Length == 0) == (m.GetParameters().Length == 0 || m.GetParameters()[0].IsOptional) ? 0 : 1)
            .FirstOrDefault();
        if (method == null) { output.WriteLine("no " + target + " to click"); return; }
        ParameterInfo[] parameters = method.GetParameters();
        // the argument where the method takes one, then the button pressed, if named;
        // a lone word that is no argument for an optional parameter is the button
        object[] args = parameters.Select(p => p.DefaultValue).ToArray();
        int used = 0;
        if (parameters.Length == 1 && rest.Length > 0)
        {
            try { args[0] = Convert.ChangeType(rest[0], parameters[0].ParameterType, CultureInfo.InvariantCulture); used = 1; }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
                // A failed conversion is refused unless the parameter is optional and its word
                // stands alone, in which case the word is kept as a button name and the default
                // stays; other exceptions propagate.
                if (!parameters[0].IsOptional || rest.Length > 1) { output.WriteLine("click not understood: " + rest[0] + " is no argument for " + target); return; }
            }
        }
        // The first word left after the argument is the button and later words are ignored, e.g.
        // "3 OK" for an int parameter gives argument 3 and button OK.
        string button = rest.Skip(used).FirstOrDefault();
        string refusal = button == null ? null : Engine.WhyNotPressable(button);
        if (refusal != null) { output.WriteLine("click refused, nothing happened: " + refusal); return; }
        // the clicked button: the one named, else the script's object
        EventSystem.current.currentSelectedGameObject = button != null ? Engine.Named(button) : script.gameObject;
        Engine.Guarded(() => method.Invoke(script, args));
    }

    /// <summary>
    /// Starts at the screen centre and moves 50 pixels a step four times, ending 200 pixels away,
    /// with one Engine.Step after each touch and after the release, seven in all; any direction
    /// other than left, right or up swipes down.
    /// </summary>
    void Swipe(string direction)
    {
        Vector2 start = new Vector2(Screen.width / 2f, Screen.height / 2f);
        Vector2 step = direction == "left" ? new Vector2(-50f, 0f) : direction == "right" ? new Vector2(50f, 0f)
            : direction == "up" ? new Vector2(0f, 50f) : new Vector2(0f, -50f);
        Input.Touch(TouchPhase.Began, start);
        Engine.Step();
        for (int i = 1; i <= 4; i++)
        {
            Input.Touch(TouchPhase.Moved, new Vector2(start.x + step.x * i, start.y + step.y * i));
            Engine.Step();
        }
        Input.Touch(TouchPhase.Ended, new Vector2(start.x + step.x * 4, start.y + step.y * 4));
        Engine.Step();
        Input.Release();
        Engine.Step();
    }
}
