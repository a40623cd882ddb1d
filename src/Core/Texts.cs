/*
 * Holds every tooltip phrase as a Phrase built from an English text and a Chinese text, with
 * numbered placeholders such as {0} for values supplied later. A few phrases are public fields for
 * direct use in code, and the rest exist only in ByPageKey, which ties each phrase to a short
 * string key. The four named fields are reused inside that list, so code and key lookups share one
 * instance.
 */
using System.Collections.Generic;

namespace InfoPack.Core;

/// <summary>
/// Static and read-only once the type is initialised, so the set of phrases is fixed for the whole
/// run.
/// </summary>
public static class Texts
    {
        /// <summary>
        /// Expects two values in placeholder order: which step it is, then how many steps there are
        /// in all.
        /// </summary>
        public static readonly Phrase BrewQuality = new Phrase("Brew quality: {0} of {1}", "酿造品质：第 {0} 档，共 {1} 档");
        public static readonly Phrase ScrapOnly = new Phrase("Only useful as scrap", "只适合回收");
        public static readonly Phrase ScrapChip = new Phrase("Scrap", "回收");
        /// <summary>
        /// The Chinese text puts {2} before {1} and {4} before {3}, so callers must pass values by
        /// placeholder number, not by where they appear in a sentence. Both languages take the same
        /// five arguments in the same order.
        /// </summary>
        public static readonly Phrase BrewScore = new Phrase("Quality {0}: {1} from {2}, {3} from {4}", "品质 {0}：{2} 起为{1}，{4} 起为{3}");
        public static readonly Phrase Inventory = new Phrase("Inventory", "背包");
        public static readonly Phrase WorkbenchDrawer = new Phrase("Workbench Drawer", "工作台抽屉");
        public static readonly Phrase UnnamedStorage = new Phrase("Storage {0}", "储物家具 {0}");

        /// <summary>
        /// Built once as an array, so entries keep the order written here. Keys are not checked for
        /// duplicates, so adding a key twice leaves both pairs in the list. Keys are case-sensitive
        /// strings grouped by prefix: sec for sections, stat for stats, fresh for freshness, grow
        /// for growing and fuel for fuel. Each phrase must get exactly as many values as it has
        /// placeholders, for example three for useBrewMix and two for span.
        /// </summary>
        public static IReadOnlyList<KeyValuePair<string, Phrase>> ByPageKey { get; } = new[]
        {
            Key("brew", BrewQuality), Key("scrap", ScrapOnly), Key("scrapChip", ScrapChip), Key("brewScore", BrewScore),

            Key("secEffects", new Phrase("Effects", "效果")),
            Key("secFresh", new Phrase("Freshness", "保质期")),
            Key("secHome", new Phrase("At home", "家中")),
            Key("secUsedIn", new Phrase("Used in", "用途")),
            Key("secGrow", new Phrase("Growing", "种植")),
            Key("secValue", new Phrase("Value", "价值")),
            Key("secMadeFrom", new Phrase("Made from", "获取方式")),
            Key("secBreaks", new Phrase("Breaks down into", "可分解为")),
            Key("secFuel", new Phrase("Fuel", "燃料")),
            Key("secFoundIn", new Phrase("Found in", "搜寻来源")),
            Key("secAbout", new Phrase("About", "描述")),

            Key("statSatiety", new Phrase("Satiety", "饱腹")),
            Key("statMood", new Phrase("Mood", "心态")),
            Key("statEnergy", new Phrase("Energy", "精力")),
            Key("statHealth", new Phrase("Health", "健康")),
            Key("statLife", new Phrase("Life", "生命")),

            Key("freshLeft", new Phrase("{0} left", "剩余 {0}")),
            Key("freshBase", new Phrase("Keeps {0} when fresh", "新鲜时保质期 {0}")),
            Key("freshRots", new Phrase("Rots into {0}", "腐烂成 {0}")),
            Key("spoiled", new Phrase("Spoiled", "已腐败")),

            Key("homeCount", new Phrase("{0} at home", "家中共有 {0}")),
            Key("where", new Phrase("{0}: {1}", "{0}：{1}")),
            Key("whereNone", new Phrase("None stored at home", "家中没有存放")),
            Key("makeNow", new Phrase("can make {0} now", "现可制作 {0}")),

            Key("useBench", new Phrase("Workbench", "工作台")),
            Key("useCook", new Phrase("Cooking", "烹饪")),
            Key("useCookTime", new Phrase("Cooking, {0}", "烹饪，{0}")),
            Key("useBrew", new Phrase("Brewed alone, quality {0}", "单独酿造，品质 {0}")),
            Key("useBrewMix", new Phrase("In a barrel: {0} satiety, {1} mood each; {2} per bottle", "酒桶中：每个 {0} 饱腹、{1} 心态；每瓶 {2} 个")),
            Key("useBrewMood", new Phrase("In a barrel: {0} mood each, no satiety", "酒桶中：每个 {0} 心态，不加饱腹")),
            Key("more", new Phrase("+{0} more", "另有 {0} 项")),

            Key("growTime", new Phrase("Grows in {0}", "生长时间 {0}")),
            Key("growHarvest", new Phrase("Harvest within {0}", "收获窗口 {0}")),
            Key("growLight", new Phrase("Light: {0}", "光照需求：{0}")),
            Key("lightLow", new Phrase("low", "低")),
            Key("lightMid", new Phrase("medium", "中")),
            Key("lightHigh", new Phrase("high", "高")),
            Key("growCold", new Phrase("Cold resistant", "抗寒")),
            Key("growYield", new Phrase("Yields {0}", "产出 {0}")),
            Key("growSeed", new Phrase("{0} chance of a seed", "{0} 概率得到种子")),

            Key("valueTrade", new Phrase("Trade value {0}", "交易价值 {0}")),
            Key("valueWeight", new Phrase("Weight {0}", "重量 {0}")),
            Key("valuePerKg", new Phrase("{0} trade value per kg", "每千克交易价值 {0}")),
            Key("satietyPerKg", new Phrase("{0} satiety per kg", "每千克饱腹 {0}")),

            Key("makeBench", new Phrase("Workbench: {0}", "工作台：{0}")),
            Key("makeCook", new Phrase("Cooking: {0}", "烹饪：{0}")),
            Key("makePlant", new Phrase("Harvest of {0}", "收获自 {0}")),
            Key("makeShred", new Phrase("Shredding {0}", "粉碎 {0}")),

            Key("fuelBurn", new Phrase("Burn value {0}", "燃烧值 {0}")),
            Key("fuelCook", new Phrase("Cooks for {0}", "可烹饪 {0}")),
            Key("fuelHeat", new Phrase("Heats for {0}", "可取暖 {0}")),
            Key("fuelPower", new Phrase("Runs a generator for {0}", "可供发电机运转 {0}")),

            Key("span", new Phrase("{0} to {1}", "{0} 至 {1}")),
            Key("hintMore", new Phrase("{0}: more", "{0}：更多")),
            Key("hintWhere", new Phrase("{0}: where", "{0}：存放位置")),
            Key("wantWish", new Phrase("You're craving this", "正想吃这个")),
            Key("wantAid", new Phrase("Relief request needs {0} more", "救助委托还需 {0} 个")),
            Key("untried", new Phrase("Never tried", "从没尝过")),
            Key("useRobot", new Phrase("Robot module, level {0}", "机器人模块，{0} 级")),
            Key("useBait", new Phrase("Trap bait: {0}", "陷阱诱饵：{0}")),

            Key("rate", new Phrase("-{0} per hour, empty in about {1}", "每小时 -{0}，约 {1} 后耗尽")),
            Key("forecast", new Phrase("Food at home lasts you about {0}", "家中食物约够你吃 {0}")),
            Key("dayShort", new Phrase("{0}d", "{0}天")),
            Key("hourShort", new Phrase("{0}h", "{0}小时")),
            Key("minuteShort", new Phrase("{0}m", "{0}分钟")),
            Key("kg", new Phrase("{0} kg", "{0} 千克")),
            Key("g", new Phrase("{0} g", "{0} 克")),
        };

        /// <summary>
        /// Pairs the key with the phrase so the list above needs one call per entry. It does no
        /// checking, so an empty or null key is stored as given.
        /// </summary>
        private static KeyValuePair<string, Phrase> Key(string pageKey, Phrase phrase)
        {
            return new KeyValuePair<string, Phrase>(pageKey, phrase);
        }
    }
