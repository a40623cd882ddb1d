/*
 * The one plug-in that the in-process job tests share: the example's host loads it once, as the mod
 * loader loads a plug-in once per process, on the sample save and with the toolkit installed, so
 * settings saved to the .cfg apply while it runs. The helpers hover the page, run frames until the
 * page shows what a test waits for, hold keys, edit the .cfg and load other saves into the game.
 */
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using GameCore;
using InfoPack.Example;
using UnityEngine;
using Xunit;

namespace InfoPack.Tests;

[CollectionDefinition("plugin")]
public sealed class PluginCollection : ICollectionFixture<PluginFixture>
{
}

public sealed class PluginFixture : IDisposable
{
    public PluginFixture()
    {
        Host = new Host(Host.SampleSave, Directory.CreateTempSubdirectory("infopack-").FullName, true, []);
        if (!Host.Run(60, () => Log().Contains("facts built")))
            throw new InvalidOperationException("the plug-in built no facts:\n" + Log());
    }

    public Host Host { get; }

    public string Log()
    {
        using var reader = new StreamReader(new FileStream(Host.LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
        return reader.ReadToEnd();
    }

    public string Text(string selector) => Host.View.Text(selector);

    public string Evaluate(string javaScript) => Host.View.Evaluate(javaScript);

    /// <summary>Runs frames until the page's text for selector passes until; gives the last text.</summary>
    public string WaitText(string selector, Func<string, bool> until, double seconds = 15)
    {
        string text = "";
        Host.Run(seconds, () => until(text = Text(selector)));
        return text;
    }

    /// <summary>Hovers an element and gives #tooltip's text once it holds every one of the words.</summary>
    public string Tooltip(string selector, params string[] words)
    {
        Host.View.MoveMouseAway();
        Host.View.Hover(selector);
        return WaitText("#tooltip", text => words.All(text.Contains));
    }

    /// <summary>Runs body while the keys are held.</summary>
    public void Holding(Action body, params KeyCode[] keys)
    {
        foreach (var key in keys) Input.Hold(key);
        try { body(); }
        finally { foreach (var key in keys) Input.Release(key); }
    }

    /// <summary>
    /// Saves the .cfg with each Key = value line changed, runs body once the plug-in logged
    /// features that passed applied, then puts the file back as it was.
    /// </summary>
    public void WithSettings(Action body, Func<string, bool> applied, params (string Key, string Value)[] settings)
    {
        string before = File.ReadAllText(Host.ConfigFile), log = Log();
        string after = settings.Aggregate(before, (text, setting) =>
            Regex.Replace(text, "^" + setting.Key + " = .*$", setting.Key + " = " + setting.Value, RegexOptions.Multiline));
        File.WriteAllText(Host.ConfigFile, after);
        try
        {
            Assert.True(Host.Run(15, () => Log().Substring(log.Length).Split('\n').Any(line => line.Contains(" features {") && applied(line))));
            body();
        }
        finally
        {
            File.WriteAllText(Host.ConfigFile, before);
            Host.Run(15, () => Log().Substring(log.Length).Split('\n').Count(line => line.Contains(" features {")) > 1);
        }
    }

    /// <summary>Loads the sample save changed by change into the game, runs body, then loads the sample again.</summary>
    public void WithSave(Action<JsonNode> change, Action body)
    {
        var save = JsonNode.Parse(File.ReadAllText(Host.SampleSave))!;
        change(save);
        string path = Path.Combine(Host.Root, "changed-save.json");
        File.WriteAllText(path, save.ToJsonString());
        SaveGame.Load(path);
        try { body(); }
        finally { SaveGame.Load(Host.SampleSave); }
    }

    public void Dispose()
    {
        Host.Dispose();
        Directory.Delete(Host.Root, true);
    }
}
