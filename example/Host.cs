/*
 * Does the host's part around the plug-in, as the game does: reads a save into the game stand-in,
 * opens the web view stand-in on the stand-in game page, sets the loader's root folder, registers
 * the toolkit when asked, holds keys, then creates Plugin and calls Load as the mod loader does.
 * Frames advance the game's clock and run the engine's components, about 60 a second.
 */
using System.Diagnostics;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using GameCore;
using GameCore.HotUpdate.ReduxUI;
using UnityEngine;
using Vuplex.WebView;

namespace InfoPack.Example;

public sealed class Host : IDisposable
{
    public const string ToolkitGuid = "com.dev.survivallog.exiledtoolkit";
    private const double FrameSeconds = 1.0 / 60;

    public static string SampleSave => Path.Combine(AppContext.BaseDirectory, "sample-save.json");

    public Host(string save, string root, bool toolkit, IEnumerable<KeyCode> held)
    {
        Root = root;
        Directory.CreateDirectory(root);
        Paths.BepInExRootPath = root;
        if (toolkit)
            IL2CPPChainloader.Instance.Plugins[ToolkitGuid] =
                new PluginInfo(new BepInPlugin(ToolkitGuid, "Exiled's Toolkit", "0.4.0"));
        foreach (var key in held)
            Input.Hold(key);
        SaveGame.Load(save);
        View = new ChromiumWebView();
        ReduxUISystem.HostWebView = View;
        new Plugin().Load();
    }

    public string Root { get; }

    public ChromiumWebView View { get; }

    public string ConfigFile => Path.Combine(Paths.ConfigPath, "com.dev.survivallog.infopack.cfg");

    public string LogFile => Path.Combine(Root, "info-pack.log");

    /// <summary>One frame: the game's clock moves, then the engine updates its components.</summary>
    public void Frame()
    {
        SaveGame.Frame();
        Engine.Frame();
    }

    /// <summary>Runs frames for about the given seconds, or until done says so; true when it did.</summary>
    public bool Run(double seconds, Func<bool>? done = null)
    {
        var clock = Stopwatch.StartNew();
        for (long frame = 1; clock.Elapsed.TotalSeconds < seconds; frame++)
        {
            Frame();
            if (done != null && done())
                return true;
            var wait = frame * FrameSeconds - clock.Elapsed.TotalSeconds;
            if (wait > 0)
                Thread.Sleep(TimeSpan.FromSeconds(wait));
        }
        return done == null;
    }

    public void Dispose() => View.Dispose();
}
