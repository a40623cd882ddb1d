/*
 * The start, run as the README runs it: the example in a process of its own, without the toolkit,
 * on a root whose .cfg the player already saved with BaseCounts off.
 */
using System.Diagnostics;
using Xunit;

namespace InfoPack.Tests;

/// <summary>
/// Runs the example once for all the tests of StartTests, as a dotnet child process that lasts 5
/// seconds and hovers one backpack slot. It keeps the root, output and log for those tests to read.
/// </summary>
public sealed class StartRun : IDisposable
{
    public StartRun()
    {
        Root = Directory.CreateTempSubdirectory("infopack-start-").FullName;
        Directory.CreateDirectory(Path.Combine(Root, "config"));
        // The cfg holds only BaseCounts = false under [Features], so the start must add every
        // other key while keeping this one.
        File.WriteAllText(Config, "[Features]\nBaseCounts = false\n");
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var arg in new[] { Path.Combine(AppContext.BaseDirectory, "Example.dll"), "--root", Root,
            "--seconds", "5", "--hover", "[data-inst=\"10001\"]" })
            start.ArgumentList.Add(arg);
        using var process = Process.Start(start)!;
        // Standard error is read asynchronously while standard output is read to its end, so
        // neither pipe can fill and stall the child.
        var error = process.StandardError.ReadToEndAsync();
        Output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        // A non-zero exit fails with both streams in the message.
        Assert.True(process.ExitCode == 0, Output + error.Result);
    }

    public string Root { get; }
    public string Output { get; }
    public string Config => Path.Combine(Root, "config", "com.dev.survivallog.infopack.cfg");
    public string Log => File.ReadAllText(Path.Combine(Root, "info-pack.log"));
    /// <summary>
    /// Everything the example printed from the first "#tooltip:" onward. Substring throws if the
    /// marker never appears.
    /// </summary>
    public string Tooltip => Output.Substring(Output.IndexOf("#tooltip:", StringComparison.Ordinal));

    public void Dispose() => Directory.Delete(Root, true);
}

public sealed class StartTests : IClassFixture<StartRun>
{
    private readonly StartRun _run;

    public StartTests(StartRun run) => _run = run;

    [Fact]
    public void StartBindsEverySettingAndLogsItsStart()
    {
        string config = File.ReadAllText(_run.Config);
        // (?m) makes ^ match at each line start, so each key must open its own line in the saved
        // cfg.
        foreach (var key in new[] { "BaseCounts", "TradeStats", "AlcoholQuality", "ScrapOnly", "CookingCodex",
            "PlanningBadges", "Wanted", "NeverTried", "StatRates", "FoodForecast", "Effects", "Fresh", "Notes", "Home",
            "UsedIn", "Grow", "Value", "MadeFrom", "Breaks", "Fuel", "FoundIn", "About", "Order", "DetailKey",
            "WhereKey", "KeepOnScreen", "SpoilBadges" })
            Assert.Matches("(?m)^" + key + " = ", config);
        Assert.Contains("[Tooltip]", config);
        Assert.Contains("===== Info Pack 0.8.17 started", _run.Log);
        Assert.Contains("[Info   :Info Pack] page script ready", _run.Output);
    }

    [Fact]
    public void WithoutTheToolkitSettingsAreReadOnce()
    {
        Assert.Contains("Exiled's Toolkit is not installed, so settings are read once at start.", _run.Output);
    }

    [Fact]
    public void SwitchSavedOffBeforeTheStartIsOffFromTheFirstFeatures()
    {
        // Only the first features line is read, which shows the saved switch was already off
        // before any later change.
        string first = _run.Log.Split('\n').First(line => line.Contains(" features {"));
        Assert.Contains("\"counts\":false", first);
        Assert.Contains("Effects", _run.Tooltip);
        Assert.DoesNotContain("at home", _run.Tooltip);
        Assert.Contains("BaseCounts = false", File.ReadAllText(_run.Config));
    }
}
