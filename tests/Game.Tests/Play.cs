using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A game played through the host, the way a player plays it, with its own saved data.</summary>
public sealed class Play : IDisposable
{
    /// <summary>
    /// Collects everything the host prints; Do returns only the part added by its own commands.
    /// </summary>
    readonly StringWriter output = new StringWriter();
    /// <summary>
    /// A fresh file per Play, so two games in one test never share saved data.
    /// </summary>
    readonly string prefsFile = Path.Combine(Path.GetTempPath(), "godong-test-" + Guid.NewGuid().ToString("N") + ".txt");
    public GameHost Host { get; }

    public Play(params string[] savedPrefs)
    {
        // Every '=' becomes a tab, so a key or value must not hold '=' itself.
        File.WriteAllLines(prefsFile, savedPrefs.Select(p => p.Replace('=', '\t')));
        Environment.SetEnvironmentVariable("GODONG_PREFS", prefsFile);
        Host = new GameHost(output);
    }

    /// <summary>Runs the commands; returns what the host printed for them.</summary>
    public string Do(string commands)
    {
        int start = output.GetStringBuilder().Length;
        foreach (string line in commands.Split('\n')) Host.Execute(line);
        // Any error the engine logged during these commands fails the test there and then.
        Assert.Empty(Engine.ErrorsSeen);
        return output.ToString().Substring(start);
    }

    public string Screen() { return Do("show"); }
    /// <summary>
    /// The most recently created script of that type, so after a scene reload it is the new one.
    /// </summary>
    public T Script<T>() where T : MonoBehaviour { return Engine.Scripts.OfType<T>().Last(); }

    /// <summary>Swipes, one a letter (u, d, l, r), each followed by the given wait.</summary>
    public string Swipes(string letters, float wait = 3f)
    {
        // Any letter other than u, d or l is sent as a right swipe. For example, "ud" with a wait
        // of 4 gives swipe up, wait 4, swipe down, wait 4.
        string commands = string.Join("\n", letters.Select(c => "swipe " + (c == 'u' ? "up" : c == 'd' ? "down" : c == 'l' ? "left" : "right") + "\nwait " + wait));
        return Do(commands);
    }
    /// <summary>
    /// Missing keys read as 0 or as an empty string, the same as values that were never saved.
    /// </summary>
    public int Int(string key) { return PlayerPrefs.GetInt(key, 0); }
    public string Text(string key) { return PlayerPrefs.GetString(key, string.Empty); }

    public void Dispose()
    {
        File.Delete(prefsFile);
        Environment.SetEnvironmentVariable("GODONG_PREFS", null);
    }
}
