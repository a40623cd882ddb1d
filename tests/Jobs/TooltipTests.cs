/*
 * The jobs of the running plug-in, read off the page as a player sees them: the tooltip's part for
 * each kind of slot, the keys and settings that shape it, the script kept on a reloaded page, live
 * settings, stat rates, the game's language, and a failure in a frame.
 */
using GameCore;
using UnityEngine;
using Xunit;

namespace InfoPack.Tests;

/// <summary>
/// Shares the one running plug-in with MarkTests. The setting and save changes below go through
/// WithSettings and WithSave, which restore the file or the sample save afterwards.
/// </summary>
[Collection("plugin")]
public sealed class TooltipTests
{
    private const string Bread = "[data-window=\"backpack\"] [data-inst=\"10001\"]";
    private const string Meat = "[data-window=\"backpack\"] [data-inst=\"10002\"]";
    private readonly PluginFixture _plugin;

    public TooltipTests(PluginFixture plugin) => _plugin = plugin;

    [Fact]
    public void AtHomeCountsTheBagTheDrawerAndEveryStorage()
    {
        Assert.Contains("6 at home", _plugin.Tooltip(Bread, "6 at home"));
    }

    [Fact]
    public void WhereKeyListsTheStoragesInTheGamesWords()
    {
        _plugin.Holding(() =>
        {
            // The three counts, 3 + 2 + 1, add up to the 6 at home checked above. While Ctrl is
            // held its hint is gone.
            string tip = _plugin.Tooltip(Bread, "Backpack: 3", "Wooden Chest: 2", "Wooden Chest 2: 1");
            Assert.Contains("Wooden Chest 2: 1", tip);
            Assert.DoesNotContain("Ctrl: where", tip);
            // With the save's Furn_Chest text removed, the two storages are named by their ids,
            // 2001 with 2 and 2002 with 1.
            _plugin.WithSave(save => save["text"]!.AsObject().Remove("Furn_Chest"),
                () => Assert.Contains("Storage 2001: 2", _plugin.Tooltip(Bread, "Storage 2001: 2", "Storage 2002: 1")));
        }, KeyCode.LeftControl);
        // Once Ctrl is released, the hint is back.
        Assert.Contains("Ctrl: where", _plugin.Tooltip(Bread, "Ctrl: where"));
    }

    [Fact]
    public void DetailKeyOnEitherSideRevealsTheDetailSections()
    {
        string berries = "[data-window=\"backpack\"] [data-inst=\"10005\"]";
        // Without a key held, only the Shift hint shows, not the detail sections.
        string tip = _plugin.Tooltip(berries, "Shift: more");
        Assert.DoesNotContain("Used in", tip);
        _plugin.Holding(() =>
        {
            tip = _plugin.Tooltip(berries, "Used in", "Brewed alone, quality 0.4");
            Assert.Contains("In a barrel: 10 satiety, 4 mood each; 3 per bottle", tip);
            Assert.DoesNotContain("Shift: more", tip);
        }, KeyCode.RightShift);
    }

    [Fact]
    public void SectionsShowTheSampleItemsFacts()
    {
        _plugin.Holding(() =>
        {
            // Waiting for both the burn value and Found in makes sure the detail sections are
            // drawn before the other lines are checked.
            string wood = _plugin.Tooltip("[data-window=\"backpack\"] [data-inst=\"10004\"]", "Burn value 300", "Found in");
            foreach (var line in new[] { "Cooks for", "Heats for", "Runs a generator for", "Old Cabinet: Abandoned Farm", "Weight 1 kg" })
                Assert.Contains(line, wood);
            string seeds = _plugin.Tooltip("[data-window=\"backpack\"] [data-inst=\"10006\"]", "Growing", "Grows in");
            Assert.Contains("Yields Potato", seeds);
            Assert.Contains("50% chance of a seed", seeds);
            Assert.Contains("Scrap Metal ×2", _plugin.Tooltip("[data-window=\"backpack\"] [data-inst=\"10003\"]", "Breaks down into"));
            Assert.Contains("Trap bait: Small animals", _plugin.Tooltip("[data-window=\"backpack\"] [data-inst=\"10007\"]", "Trap bait"));
            Assert.Contains("Robot module, level 2", _plugin.Tooltip("[data-window=\"backpack\"] [data-inst=\"10008\"]", "Robot module"));
        }, KeyCode.LeftShift);
    }

    [Fact]
    public void NotesNameTheBrewTierAndScrap()
    {
        _plugin.Holding(() =>
        {
            Assert.Contains("Brew quality: 2 of 3", _plugin.Tooltip("[data-window=\"shelf\"] [data-cfg=\"502\"]", "Brew quality"));
            Assert.Contains("Only useful as scrap", _plugin.Tooltip("[data-window=\"backpack\"] [data-inst=\"10003\"]", "Only useful"));
        }, KeyCode.LeftShift);
    }

    [Fact]
    public void NotesNameTheCravingAndWhatAReliefRequestStillNeeds()
    {
        _plugin.Holding(() =>
        {
            Assert.Contains("You're craving this", _plugin.Tooltip(Meat, "You're craving"));
            // The bread tooltip is awaited on its relief line, so the craving note's absence is
            // checked on a fully drawn tooltip.
            string bread = _plugin.Tooltip(Bread, "Relief request needs 4 more");
            Assert.DoesNotContain("You're craving this", bread);
        }, KeyCode.LeftShift);
    }

    [Fact]
    public void NotesNameFoodNeverTried()
    {
        _plugin.Holding(() =>
        {
            Assert.Contains("Never tried", _plugin.Tooltip(Meat, "Never tried"));
            Assert.DoesNotContain("Never tried", _plugin.Tooltip(Bread, "Notes", "Relief request"));
        }, KeyCode.LeftShift);
    }

    [Fact]
    public void TradeStatsShowEffectsOnTheTradersShelf()
    {
        string shelf = "[data-window=\"shelf\"] [data-cfg=\"101\"]";
        Assert.Contains("Satiety +20", _plugin.Tooltip(shelf, "Effects"));
        // The tooltip is awaited on its at-home line, because the missing Effects section cannot
        // itself be waited for.
        _plugin.WithSettings(() => Assert.DoesNotContain("Effects", _plugin.Tooltip(shelf, "6 at home")),
            line => line.Contains("\"stats\":false"), ("TradeStats", "false"));
    }

    [Fact]
    public void CookingCodexShowsAnIngredientAndARecipesDish()
    {
        string meat = "[data-window=\"cooking\"] [data-cfg=\"102\"]";
        Assert.Contains("Satiety +10", _plugin.Tooltip(meat, "Spoils fast; better cooked."));
        Assert.Contains("Mood +8", _plugin.Tooltip("[data-recipe=\"1\"]", "Satiety +35"));
        // With the codex off, the tooltip holds the item's name alone.
        _plugin.WithSettings(() => Assert.Equal("Raw Meat", _plugin.Tooltip(meat, "Raw Meat").Trim()),
            line => line.Contains("\"codex\":false"), ("CookingCodex", "false"));
    }

    [Fact]
    public void OrderAndModesComeFromTheCfg()
    {
        // Order "Home, Effects" must show up in the logged features as ["home","effects", and
        // Fresh = Off as "fresh":"off".
        _plugin.WithSettings(() =>
        {
            string tip = _plugin.Tooltip(Bread, "At home", "Effects");
            Assert.True(tip.IndexOf("At home", StringComparison.Ordinal) < tip.IndexOf("Effects", StringComparison.Ordinal), tip);
            Assert.DoesNotContain("Freshness", tip);
        }, line => line.Contains("\"order\":[\"home\",\"effects\"") && line.Contains("\"fresh\":\"off\""),
            ("Order", "Home, Effects"), ("Fresh", "Off"));
    }

    [Fact]
    public void ToolkitAppliesASettingSavedWhileThePluginRuns()
    {
        // The fixture's host runs with the toolkit, so a cfg saved mid-run switches the at-home
        // count off without a restart.
        _plugin.WithSettings(() => Assert.DoesNotContain("at home", _plugin.Tooltip(Bread, "Effects")),
            line => line.Contains("\"counts\":false"), ("BaseCounts", "false"));
    }

    [Fact]
    public void ScriptIsPutBackAfterThePageReloads()
    {
        // Only log text written after this point is searched, so "page script ready" lines from
        // the first load do not count.
        int logged = _plugin.Log().Length;
        _plugin.Host.View.Reload();
        Assert.True(_plugin.Host.Run(15, () => _plugin.Log().Substring(logged).Contains("page script ready")));
        Assert.Contains("page script sent to the web UI", _plugin.Log().Substring(logged));
        Assert.Contains("Satiety +20", _plugin.Tooltip(Bread, "6 at home", "Satiety +20"));
    }

    [Fact]
    public void StatRatesAndFoodForecastShowAfterHalfAGameHour()
    {
        SaveGame.Load(InfoPack.Example.Host.SampleSave);
        // Both the hourly rate and the forecast are awaited on the stat 1 tooltip before the
        // forecast's 3d is checked.
        string tip = _plugin.Tooltip("[data-stat=\"1\"]", "-4 per hour, empty in about", "Food at home lasts you about");
        Assert.Contains("Food at home lasts you about 3d", tip);
        Assert.Contains("-3 per hour", _plugin.Tooltip("[data-stat=\"3\"]", "per hour"));
    }

    [Fact]
    public void FactsAreBuiltAgainInChineseWhenTheLanguageChanges()
    {
        // The language is switched through the save, and the Chinese tooltip for the bread must
        // still show the count 6.
        _plugin.WithSave(save => save["world"]!["language"] = "ChineseSimplified",
            () => Assert.Contains("家中共有 6", _plugin.Tooltip(Bread, "效果", "饱腹 +20")));
    }

    [Fact]
    public void FailureRepeatedEveryFrameIsLoggedOnce()
    {
        int logged = _plugin.Log().Length;
        // A home map id of 99 is loaded and frames run for 7 seconds. Even so, the log must gain
        // only one update-failed line, and that line must name KeyNotFoundException.
        _plugin.WithSave(save => save["world"]!["homeMapId"] = 99, () => _plugin.Host.Run(7));
        var failures = _plugin.Log().Substring(logged).Split('\n').Where(line => line.Contains("update failed")).ToList();
        Assert.Single(failures);
        Assert.Contains("KeyNotFoundException", failures[0]);
    }
}
