/*
 * Serializes wiki entries into two compact JSON strings built by hand. Items maps every item id
 * the wiki mentions to its trimmed name and icon, and Wiki maps each entry id to an object with
 * short keys. Each entry is assembled field by field from small helpers that return JSON
 * fragments, and most fields are left out when their value is zero, empty or null. Numbers use the
 * invariant culture, and ids appear in ascending order.
 */
using System.Globalization;
using System.Linq;

namespace InfoPack.Core;

public static class WikiJson
{
    public static string Items(
        GameTables tables,
        IGameText text,
        SortedDictionary<int, WikiEntry> wiki)
    {
        // Only the first row for each positive id supplies its icon. Later duplicates, and ids of
        // zero or below, are ignored.
        var icons = new Dictionary<int, string>();
        foreach (var item in tables.Items)
            if (item.Id > 0 && !icons.ContainsKey(item.Id)) icons[item.Id] = item.Icon;
        // Ids come from the entries and from every item they reference, but only ids that have an
        // icon are kept. That filter is what lets icons[id] below never miss, and the sorted set
        // drops duplicates and fixes the order.
        var ids = new SortedSet<int>(wiki.Keys
            .Concat(wiki.Values.SelectMany(entry => entry.ReferencedItems()))
            .Where(icons.ContainsKey));
        // Each item becomes "id":[name,icon], and a null or blank name is written as an empty
        // string.
        return "{" + string.Join(",", ids.Select(id =>
            Key(id) + ":[" + JsText.Literal(Trimmed(text.ItemName(id))) + "," + JsText.Literal(icons[id]) + "]")) + "}";
    }

    /// <summary>
    /// Entries follow the dictionary's ascending key order, so the same data always produces the
    /// same string.
    /// </summary>
    public static string Wiki(SortedDictionary<int, WikiEntry> wiki)
    {
        return "{" + string.Join(",", wiki.Select(pair => Key(pair.Key) + ":" + Entry(pair.Value))) + "}";
    }

    private static string Entry(WikiEntry entry)
    {
        var fields = new List<string>();
        // A non-null but empty effect list still writes "fx":[], whereas the other lists are left
        // out when empty.
        if (entry.Effects != null)
            fields.Add(Field("fx", JsonArray(entry.Effects.Select(OneDecimal))));
        if (entry.ShelfLifeDays > 0) fields.Add(Field("life", Number(entry.ShelfLifeDays)));
        if (entry.RotProduct > 0) fields.Add(Field("rot", Number(entry.RotProduct)));
        if (entry.Weight > 0) fields.Add(Field("wt", Number(entry.Weight)));
        // Trade value is kept whenever it is non-zero, so negative values are written. The other
        // numbers here are dropped unless they are positive.
        if (entry.TradeValue != 0) fields.Add(Field("tv", Number(entry.TradeValue)));
        if (entry.Uses.Count > 0) fields.Add(Field("use", JsonArray(entry.Uses.Select(Use))));
        if (entry.Sources.Count > 0) fields.Add(Field("make", JsonArray(entry.Sources.Select(Source))));
        if (entry.Shred.Count > 0)
            fields.Add(Field("shred", JsonArray(entry.Shred.Select(shred => Pair(shred.ConfigId, shred.Count)))));
        if (entry.CutProduct > 0) fields.Add(Field("cut", Number(entry.CutProduct)));
        if (entry.BurnValue > 0) fields.Add(Field("burn", Number(entry.BurnValue)));
        if (entry.Burn != null) fields.Add(Field("bt", Burned(entry.Burn)));
        if (entry.Growth != null) fields.Add(Field("grow", Grow(entry.Growth)));
        if (entry.FoundIn.Count > 0) fields.Add(Field("found", JsonArray(entry.FoundIn.Select(Found))));
        return JsonObject(fields);
    }

    /// <summary>
    /// Each use becomes an object tagged by "k". A cook use writes "t" only when its time is
    /// positive, and any subtype not listed here throws, so a new ItemUse kind must be added to
    /// this switch.
    /// </summary>
    private static string Use(ItemUse use) => use switch
    {
        ItemUse.Bench bench => JsonObject([Kind("bench"), Field("out", Number(bench.Product)),
            Field("need", Needs(bench.Needs))]),
        ItemUse.Cook cook => JsonObject(cook.Seconds > 0
            ? [Kind("cook"), Field("out", Number(cook.Dish)), Field("t", Number(cook.Seconds))]
            : [Kind("cook"), Field("out", Number(cook.Dish))]),
        ItemUse.Brew brew => Brewed(brew),
        _ => throw new InvalidOperationException("unhandled item use " + use),
    };

    /// <summary>
    /// Bench sources always write "need", even when it is empty, while cook sources leave it out
    /// when empty (see Cooked).
    /// </summary>
    private static string Source(ItemSource source) => source switch
    {
        ItemSource.Bench bench => JsonObject([Kind("bench"), Field("need", Needs(bench.Needs))]),
        ItemSource.Cook cook => Cooked(cook),
        ItemSource.Plant plant => JsonObject([Kind("plant"), Field("from", Number(plant.Seed))]),
        ItemSource.Shred shred => JsonObject([Kind("shred"), Field("from", Number(shred.From)),
            Field("n", Number(shred.Count))]),
        _ => throw new InvalidOperationException("unhandled item source " + source),
    };

    private static string Brewed(ItemUse.Brew brew)
    {
        var fields = new List<string> { Kind("brew"), Field("s", Rounded(brew.Satiety, 1)),
            Field("m", Rounded(brew.Mood, 1)) };
        // Quality, bottle count and product are written only when the brew has an Alone part, and
        // the product only when it is positive.
        if (brew.Alone != null)
        {
            fields.Add(Field("q", Rounded(brew.Alone.Quality, 2)));
            fields.Add(Field("n", Number(brew.Alone.ItemsPerBottle)));
            if (brew.Alone.Product > 0) fields.Add(Field("out", Number(brew.Alone.Product)));
        }
        return JsonObject(fields);
    }

    /// <summary>
    /// Each burn mode appears only when it is set, so a BurnTimes with none set gives {}.
    /// </summary>
    private static string Burned(BurnTimes burn)
    {
        var fields = new List<string>();
        if (burn.Cooking != null) fields.Add(Field("c", Span(burn.Cooking)));
        if (burn.Heater != null) fields.Add(Field("h", Span(burn.Heater)));
        if (burn.Generator != null) fields.Add(Field("g", Span(burn.Generator)));
        return JsonObject(fields);
    }

    private static string Span(BurnSpan span) => Pair(span.Shortest, span.Longest);

    private static string Cooked(ItemSource.Cook cook)
    {
        var fields = new List<string> { Kind("cook") };
        if (cook.Needs.Count > 0) fields.Add(Field("need", Needs(cook.Needs)));
        if (cook.Seconds > 0) fields.Add(Field("t", Number(cook.Seconds)));
        return JsonObject(fields);
    }

    /// <summary>
    /// Time, harvest, light and cold are always written. Gain is left out when empty, and the seed
    /// rate is always the last field.
    /// </summary>
    private static string Grow(Growth growth)
    {
        var fields = new List<string> { Field("t", Number(growth.Seconds)),
            Field("h", Number(growth.HarvestSeconds)), Field("light", Number(growth.LightNeed)),
            Field("cold", Number(growth.ColdResistance)) };
        if (growth.Gain.Count > 0) fields.Add(Field("gain", JsonArray(growth.Gain.Select(Number))));
        fields.Add(Field("seed", Rate(growth.SeedRate)));
        return JsonObject(fields);
    }

    private static string Found(LootSource found)
    {
        var fields = new List<string> { Field("src", JsText.Literal(found.Furniture)) };
        if (found.Places.Count > 0) fields.Add(Field("at", JsonArray(found.Places.Select(JsText.Literal))));
        return JsonObject(fields);
    }

    private static string Needs(IEnumerable<Ingredient> needs) => JsonArray(needs.Select(need => Pair(
        need.ConfigId, need.Count)));

    private static string Pair(int id, int count) => "[" + Number(id) + "," + Number(count) + "]";

    private static string Kind(string kind) => Field("k", JsText.Literal(kind));

    private static string Field(string key, string value) => JsText.Literal(key) + ":" + value;

    private static string JsonObject(IEnumerable<string> fields) => "{" + string.Join(",", fields) + "}";

    private static string JsonArray(IEnumerable<string> values) => "[" + string.Join(",", values) + "]";

    /// <summary>
    /// JSON object keys must be strings, so the numeric id is quoted: 7 becomes "7".
    /// </summary>
    private static string Key(int id) => "\"" + Number(id) + "\"";

    private static string Number(int value) => value.ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// Keeps at most one decimal and drops a trailing zero: 1.0 gives "1" and 1.26 gives "1.3".
    /// </summary>
    private static string OneDecimal(double value) => value.ToString("0.#", CultureInfo.InvariantCulture);

    private static string Rounded(double value, int decimals)
    {
        // Midpoints round away from zero, so 0.25 at one decimal gives 0.3 rather than the default
        // banker's rounding result of 0.2.
        var rounded = Math.Round(value, decimals, MidpointRounding.AwayFromZero);
        // Negative zero compares equal to zero, so this swaps -0 for +0 and keeps "-0" out of the
        // output. For example, -0.004 at two decimals rounds to -0.
        if (rounded == 0) rounded = 0;
        return rounded.ToString("0.##", CultureInfo.InvariantCulture);
    }

    private static string Rate(float rate)
    {
        // Widening the float to double carries binary noise (0.1f becomes 0.100000001…). Rounding
        // to three places removes it, so 0.1f prints "0.1".
        var rounded = Math.Round(rate, 3);
        if (rounded == 0) rounded = 0;
        return rounded.ToString("0.###", CultureInfo.InvariantCulture);
    }

    private static string Trimmed(string? text) => string.IsNullOrWhiteSpace(text) ? "" : text.Trim();
}
