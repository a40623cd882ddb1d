/*
 * Starts the mod: binds one on/off switch per feature plus the tooltip settings, opens the mod's
 * own log file and applies the Harmony patches. If patching fails, Load returns at once, so no
 * session, watcher or ticker is created. Otherwise it builds an InfoSession around a factory that
 * reads the current switch values. It then registers a watcher that rebuilds those values and
 * pushes them into the shared TipKeys and the session whenever a watched entry changes. Last, it
 * hands the session and log to InfoTicker and adds it as a component.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;
using InfoPack.Adapters;
using InfoPack.Core;

namespace InfoPack;

/// <summary>
/// The soft dependency lets the plugin load with or without the toolkit; the check in Load decides
/// whether settings can change at run time.
/// </summary>
[BepInPlugin(Guid, "Info Pack", Version)]
[BepInDependency(OptionalLive.ToolkitGuid, BepInDependency.DependencyFlags.SoftDependency)]
public sealed class Plugin : BasePlugin
{
    /// <summary>
    /// Serves as both the plugin id and the Harmony instance id.
    /// </summary>
    private const string Guid = "com.dev.survivallog.infopack";
    private const string Version = "0.8.17";

    public override void Load()
    {
        // Only logs a notice; setup goes on the same way, and the watcher below is still
        // registered.
        if (!OptionalLive.IsToolkitInstalled)
        {
            Log.LogInfo(OptionalLive.MissingNote);
        }

        // Each Bind returns a live entry; its Value is read each time a Features object is built,
        // not copied here.
        var baseCounts = Config.Bind("Features", "BaseCounts", true,
            "When on (the default), item tooltips in the backpack, storage, trade and cooking windows get an "
            + "'At home' section with how many of that item are in your backpack, every storage at home and the "
            + "workbench drawer. Turn it off if you also use the ItemTotals mod, so tooltips don't show two counts.\n"
            + "开启时（默认），背包、储物、交易和烹饪界面的物品提示会多一栏「家中」，显示这件物品在背包、家里所有储物家具和工作台抽屉里一共有多少。"
            + "如果同时装了 ItemTotals 模组，请关闭此项，免得提示里出现两行数量。");
        var tradeStats = Config.Bind("Features", "TradeStats", true,
            "When on (the default), the tooltip of an item on the trader's shelf in the trade window shows what "
            + "it does to satiety, mood, energy, health and life.\n"
            + "开启时（默认），交易界面里对方货架上物品的提示会显示它对饱腹、心态、精力、健康和生命的影响。");
        var alcoholQuality = Config.Bind("Features", "AlcoholQuality", true,
            "When on (the default), a brewed drink's tooltip shows its tier, like 'Brew quality: 2 of 3' (1 is the "
            + "lowest). While you set up a brew, the brew panel also shows the batch's quality score and the score "
            + "each better tier starts at.\n"
            + "开启时（默认），酿出的酒在提示里会显示档次，例如「酿造品质：第 2 档，共 3 档」（1 为最低档）。"
            + "在酿酒桶准备开始酿造时，面板还会显示这一批的品质分数，以及更高档次各自从多少分起。");
        var scrapOnly = Config.Bind("Features", "ScrapOnly", true,
            "When on (the default), items only worth shredding get an 'Only useful as scrap' line in their "
            + "tooltip, a 'Scrap' chip on their backpack slot and a 'Scrap' tag in the pickup list.\n"
            + "开启时（默认），只值得粉碎的物品会在提示里多一行「只适合回收」，在背包格子上显示「回收」角标，"
            + "并在拾取列表里带上「回收」标记。");
        var cookingCodex = Config.Bind("Features", "CookingCodex", true,
            "When on (the default), hovering an ingredient in the cooking window adds its description and stats to "
            + "the tooltip. Hovering a recipe does the same for the dish it makes. Turning it off leaves the cooking "
            + "window's tooltips as the game draws them, with nothing added by Info Pack.\n"
            + "开启时（默认），在烹饪界面悬停食材，提示里会加上它的描述和属性；悬停菜谱，则加上做出的菜肴的描述"
            + "和属性。关闭后，烹饪界面的提示恢复游戏原样，不再显示 Info Pack 的内容。");
        var planningBadges = Config.Bind("Features", "PlanningBadges", true,
            "When on (the default), cards on the Survival Planning screen get a small badge on their picture. "
            + "A timed card shows how long it lasts, like '3d' or '24h'. A card that takes effect once shows "
            + "'1x'. Cards that last for good get no badge.\n"
            + "开启时（默认），生存规划界面的卡牌图片上会显示一个小角标。有时限的卡牌显示持续时间，例如「3d」或"
            + "「24h」；只生效一次的卡牌显示「1x」。永久生效的卡牌没有角标。");
        var wanted = Config.Bind("Features", "Wanted", true,
            "When on (the default), an item's tooltip says when it is the food you are craving, or how many more "
            + "of it a relief request still needs. Items a relief request needs also get a star on their "
            + "backpack slot.\n"
            + "开启时（默认），如果物品正是你想吃的食物，或者救助委托还需要它，提示里会写明，并显示还差几个。"
            + "救助委托需要的物品在背包格子上还会显示一颗星。");
        var neverTried = Config.Bind("Features", "NeverTried", true,
            "When on (the default), food and drink you have never had get a 'Never tried' line in their tooltip.\n"
            + "开启时（默认），从没吃过的食物和饮品，提示里会多一行「从没尝过」。");
        var statRates = Config.Bind("Features", "StatRates", true,
            "When on (the default), hovering a stat bar on the HUD shows how much it drops per game hour "
            + "and about how long until it is empty. The rate shows after about half a game hour of play.\n"
            + "开启时（默认），悬停界面上的状态条，会显示它每个游戏小时下降多少，以及大约多久后耗尽。"
            + "游戏内过去约半小时后才会显示。");
        var foodForecast = Config.Bind("Features", "FoodForecast", true,
            "When on (the default), hovering the satiety bar on the HUD shows about how many days the food at "
            + "home lasts you. It counts the satiety of every food item at home against how fast you get hungry, "
            + "and leaves out spoiling and cooking.\n"
            + "开启时（默认），悬停界面上的饱腹条，会显示家中食物大约够你吃几天。按家中所有食物的饱腹值和你饿"
            + "的速度估算，不计腐坏和烹饪。");
        // The entries whose change fires the watcher, together with the tooltip entries; a new
        // feature switch must be added here to react to edits.
        ConfigEntryBase[] features =
        {
            baseCounts, tradeStats, alcoholQuality, scrapOnly, cookingCodex, planningBadges, wanted, neverTried,
            statRates, foodForecast,
        };
        // Binds the tooltip entries (keys, layout, spoil badges, keep on screen) on the same
        // config file.
        var tooltip = new TooltipConfig(Config);

        var log = new InfoLog(Log, Path.Combine(Paths.BepInExRootPath, "info-pack.log"));
        log.Write("===== Info Pack " + Version + " started");
        // A false result ends Load before anything that draws is created.
        if (!PageMessages.Apply(new Harmony(Guid), log.Write))
        {
            return;
        }

        // One TipKeys instance is shared by the session and the watcher, which updates it in place
        // through Use.
        var keys = new TipKeys(tooltip.DetailKey.Value, tooltip.WhereKey.Value);
        // The factory and the watcher build Features the same way; a new switch has to be wired
        // into both, or live changes and first reads will disagree.
        var session = new InfoSession(
            () => new Features(
                baseCounts.Value, tradeStats.Value, alcoholQuality.Value, scrapOnly.Value, cookingCodex.Value,
                planningBadges.Value)
                {
                    SpoilBadges = tooltip.SpoilBadges.Value,
                    KeepOnScreen = tooltip.KeepOnScreen.Value,
                    Tip = tooltip.Layout(),
                    Wanted = wanted.Value,
                    NeverTried = neverTried.Value,
                    StatRates = statRates.Value,
                    FoodForecast = foodForecast.Value,
                },
            keys,
            new WebPage(log.Write),
            new GameTableReader(log.Write),
            new GameTextReader(),
            log.Write);

        OptionalLive.Watch(
            () =>
            {
                var next = new Features(
                    baseCounts.Value, tradeStats.Value, alcoholQuality.Value, scrapOnly.Value, cookingCodex.Value,
                    planningBadges.Value)
                {
                    SpoilBadges = tooltip.SpoilBadges.Value,
                    KeepOnScreen = tooltip.KeepOnScreen.Value,
                    Tip = tooltip.Layout(),
                    Wanted = wanted.Value,
                    NeverTried = neverTried.Value,
                    StatRates = statRates.Value,
                    FoodForecast = foodForecast.Value,
                };
                // Keys are updated before the session gets the new features.
                keys.Use(tooltip.DetailKey.Value, tooltip.WhereKey.Value);
                session.UseFeatures(next);
                log.Write(next.IsAnyOn ? "features " + next.ToJson() : "every feature is off, nothing is drawn");
            },
            features.Concat(tooltip.Entries()).ToArray());

        // Both statics are assigned before AddComponent, so the component is created with them
        // already set.
        InfoTicker.Session = session;
        InfoTicker.Log = log.Write;
        AddComponent<InfoTicker>();
    }
}
