/*
 * What the page script draws outside the tooltip's sections: spoil corners, scrap chips, relief
 * stars, planning badges, the brew panel's score, and a tooltip kept inside the window.
 */
using UnityEngine;
using Xunit;

namespace InfoPack.Tests;

/// <summary>
/// Shares the one plug-in with the other tests in the plugin collection, which xUnit runs one at a
/// time. Settings and saves one test changes are put back by WithSettings and WithSave before the
/// next test runs.
/// </summary>
[Collection("plugin")]
public sealed class MarkTests
{
    private readonly PluginFixture _plugin;

    public MarkTests(PluginFixture plugin) => _plugin = plugin;

    /// <summary>The marks inside the element, as class:text pairs.</summary>
    private string Marks(string selector) => _plugin.Evaluate("(() => { const el = document.querySelector('" + selector +
        "'); return el ? Array.from(el.querySelectorAll('[class^=\"ip-\"]')).map(n => n.className + ':' + n.textContent).join(';') : 'missing'; })()");

    /// <summary>
    /// Runs frames for up to 15 seconds until the marks contain wanted, then returns the last marks
    /// read. On a timeout the assertion therefore shows what the page did draw.
    /// </summary>
    private string WaitMarks(string selector, string wanted)
    {
        string marks = "";
        _plugin.Host.Run(15, () => (marks = Marks(selector)).Contains(wanted));
        return marks;
    }

    [Fact]
    public void SpoilCornersAreRedWithinADayAndAmberWhenHalfGone()
    {
        Assert.Contains("ip-spoil ip-red", WaitMarks("[data-inst=\"10002\"]", "ip-spoil"));
        Assert.Contains("ip-spoil ip-amber", WaitMarks("[data-inst=\"10203\"]", "ip-spoil"));
        // These absences are read once, without waiting, after the waits above have seen spoil
        // marks drawn on other slots.
        Assert.DoesNotContain("ip-spoil", Marks("[data-inst=\"10001\"]"));
        Assert.DoesNotContain("ip-spoil", Marks("[data-inst=\"10201\"]"));
    }

    [Fact]
    public void ScrapChipOnTheBackpackSlotAndTagInThePickupList()
    {
        Assert.Contains("ip-scrap:Scrap", WaitMarks("[data-window=\"backpack\"] [data-inst=\"10003\"]", "ip-scrap"));
        Assert.Contains("ip-scrap:Scrap", WaitMarks("[data-window=\"pickup\"] [data-inst=\"10502\"]", "ip-scrap"));
        Assert.DoesNotContain("ip-scrap", Marks("[data-window=\"pickup\"] [data-inst=\"10501\"]"));
    }

    [Fact]
    public void StarOnBackpackSlotsAReliefRequestNeeds()
    {
        Assert.Contains("ip-star", WaitMarks("[data-window=\"backpack\"] [data-inst=\"10004\"]", "ip-star"));
        Assert.Contains("ip-star", Marks("[data-window=\"backpack\"] [data-inst=\"10001\"]"));
        Assert.DoesNotContain("ip-star", Marks("[data-window=\"backpack\"] [data-inst=\"10002\"]"));
    }

    [Fact]
    public void MarksFollowTheirSwitches()
    {
        WaitMarks("[data-inst=\"10002\"]", "ip-spoil");
        _plugin.WithSettings(() =>
        {
            // A wait for "never" runs the full 15 seconds, giving the page time to drop the
            // switched-off marks. Relief stars are not switched here, so they are stripped before
            // the result must be empty.
            Assert.Equal("", WaitMarks("[data-inst=\"10002\"]", "never").Replace("ip-star:★", "").Trim(';'));
            Assert.DoesNotContain("ip-scrap", Marks("[data-inst=\"10003\"]"));
        }, line => line.Contains("\"badges\":false") && line.Contains("\"scrap\":false"),
            ("SpoilBadges", "false"), ("ScrapOnly", "false"));
    }

    [Fact]
    public void PlanningCardsShowHowLongTheyLast()
    {
        Assert.Contains("ip-plan:3d", WaitMarks("[data-talent=\"701\"]", "ip-plan"));
        Assert.Contains("ip-plan:1x", WaitMarks("[data-talent=\"702\"]", "ip-plan"));
        // Marks gives "" only when the element exists but holds no ip- mark, and "missing" when
        // nothing matches. An empty result therefore proves card 703 is drawn without a badge.
        Assert.Equal("", Marks("[data-talent=\"703\"]"));
    }

    [Fact]
    public void BrewPanelShowsTheBatchScoreAndTheBetterTiers()
    {
        Assert.Contains("ip-brewscore:Quality 0.4: Berry Wine from 0.3, Fine Berry Wine from 0.6",
            WaitMarks("[data-window=\"brew\"]", "ip-brewscore"));
    }

    [Fact]
    public void TooltipNearTheBottomIsKeptInsideTheWindow()
    {
        // The tooltip is opened with Shift held so the detail sections, Found in among them, are
        // shown. The script then checks the box is not empty and lies between the window's top and
        // bottom.
        _plugin.Holding(() => _plugin.Tooltip("[data-window=\"pickup\"] [data-inst=\"10501\"]", "Found in"), KeyCode.LeftShift);
        Assert.Equal("true", _plugin.Evaluate(
            "(() => { const r = document.getElementById('tooltip').getBoundingClientRect(); return r.height > 0 && r.top >= 0 && r.bottom <= innerHeight; })()"));
    }
}
