/*
 * Builds one JSON object for the page by joining members as text. Each id table is filtered into a
 * SortedDictionary, so ids come out in ascending order and are written as quoted numeric keys.
 * Optional members appear only when the matching Features flag is set. Names and descriptions are
 * fetched through IGameText, so they follow the game's current language.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace InfoPack.Core
{
    /// <summary>
    /// The data the page is built from, as JSON.
    /// </summary>
    public static class PageFacts
    {
        /// <summary>
        /// Everything the page is built from, with names and descriptions
        /// in the player's language.
        /// </summary>
        public static string Build(GameTables tables, IGameText text, Features features)
        {
            var members = new List<string>();
            // The wiki is built once here and shared by the items and wiki members below.
            var wiki = ItemWiki.Build(tables, text);
            members.Add(Member("desc", TextObject(Descriptions(tables.Items, text))));
            // A disabled feature leaves its key out entirely rather than sending an empty value.
            if (features.CookingCodex) members.Add(Member("dish", NumberObject(Dishes(tables.Cooking))));
            if (features.AlcoholQuality) members.Add(Member("brew", BrewObject(BrewTiers.Map(tables.BrewProducts))));
            // Scrap ids are written as a plain JSON array, in the order ScrapRule returns them.
            if (features.ScrapOnly) members.Add(Member("scrap", "["
                + string.Join(",", ScrapRule.ScrapOnly(tables).Select(Number))
                + "]"));
            if (features.PlanningBadges)
            {
                members.Add(Member("plan", TextObject(PlanBadges.Map(tables.Talents, tables.BuffDurations))));
            }
            members.Add(Member("bait", TextObject(BaitKinds(tables.TrapBait, text))));
            // The robot modules are copied into a SortedDictionary so their ids are written in
            // ascending order, like the other id maps.
            members.Add(Member("robot", NumberObject(new SortedDictionary<int, int>(tables.RobotModules.ToDictionary(
                pair => pair.Key,
                pair => pair.Value)))));
            members.Add(Member("items", WikiJson.Items(tables, text, wiki)));
            members.Add(Member("wiki", WikiJson.Wiki(wiki)));
            members.Add(Member("ui", Ui(text.IsChinese())));
            return "{" + string.Join(",", members) + "}";
        }

        /// <summary>The page's own words, in the language the player is playing in.</summary>
        public static string Ui(bool isChinese) => "{"
            + string.Join(",", Texts.ByPageKey.Select(pair => Member(pair.Key, JsText.Literal(pair.Value.Pick(isChinese)))))
            + "}";

        /// <summary>Counts per id, as a JSON object sorted by id.</summary>
        public static string Counts(IReadOnlyDictionary<int, int> counts) =>
            NumberObject(new SortedDictionary<int, int>(counts.ToDictionary(pair => pair.Key, pair => pair.Value)));

        /// <summary>The page's name for each bait kind, in the player's own language.</summary>
        public static SortedDictionary<int, string> BaitKinds(
            IReadOnlyDictionary<int, string> trapBait, IGameText text)
        {
            var names = new SortedDictionary<int, string>();
            // Several baits share one name key; each answer asks the game once.
            var asked = new Dictionary<string, string>();
            foreach (var bait in trapBait)
            {
                // The lookup result is cached even when it is blank, so a key with missing text is
                // still asked only once. Blank names are then dropped and the rest are trimmed.
                if (!asked.TryGetValue(bait.Value, out var name)) asked[bait.Value] = name = text.LocalText(bait.Value);
                if (!string.IsNullOrWhiteSpace(name)) names[bait.Key] = name.Trim();
            }
            return names;
        }

        /// <summary>Each item's description, in the player's own language.</summary>
        public static SortedDictionary<int, string> Descriptions(IEnumerable<ItemRow> items, IGameText text)
        {
            var descriptions = new SortedDictionary<int, string>();
            foreach (var item in items)
            {
                // Ids of zero or below are never looked up and never appear in the output.
                var desc = item.Id > 0 ? text.Description(item.Id) : null;
                if (!string.IsNullOrWhiteSpace(desc)) descriptions[item.Id] = desc.Trim();
            }
            return descriptions;
        }

        /// <summary>Recipe id to the dish it makes.</summary>
        public static SortedDictionary<int, int> Dishes(IEnumerable<CookingRecipe> recipes)
        {
            var dishes = new SortedDictionary<int, int>();
            foreach (var recipe in recipes)
                if (recipe.Id > 0 && recipe.Dish > 0) dishes[recipe.Id] = recipe.Dish;
            return dishes;
        }

        private static string Member(string key, string value) => JsText.Literal(key) + ":" + value;

        private static string TextObject(SortedDictionary<int, string> values) =>
            "{" + string.Join(",", values.Select(pair => Key(pair.Key) + ":" + JsText.Literal(pair.Value))) + "}";

        private static string NumberObject(SortedDictionary<int, int> values) =>
            "{" + string.Join(",", values.Select(pair => Key(pair.Key) + ":" + Number(pair.Value))) + "}";

        private static string BrewObject(IReadOnlyDictionary<int, BrewTier> tiers)
        {
            var json = new StringBuilder("{");
            foreach (var tier in tiers.OrderBy(pair => pair.Key))
            {
                // A length above one means an entry already follows the opening brace, so a comma
                // is needed first. For example, a tier with Rank 2 Of 3 under id 5 writes
                // "5":[2,3].
                if (json.Length > 1) json.Append(',');
                json.Append(Key(tier.Key)).Append(":[").Append(Number(tier.Value.Rank)).Append(',').Append(Number(tier.Value.Of)).Append(']');
            }
            return json.Append('}').ToString();
        }

        /// <summary>
        /// JSON object keys must be strings, so each id is quoted; for example, 42 becomes "42".
        /// </summary>
        private static string Key(int id) => "\"" + Number(id) + "\"";
        /// <summary>
        /// Invariant culture keeps the number output the same whatever the player's system locale
        /// is.
        /// </summary>
        private static string Number(int value) => value.ToString(CultureInfo.InvariantCulture);
    }
}
