/*
 * Builds the wiki entry of every item from the game tables: its effects and numbers, what it is
 * used in, where it comes from, what it shreds into, how it grows, where it is found and how long
 * it burns. Each table is indexed once by item id, then each item reads its own lists. Items with
 * nothing to show are left out.
 */
using System.Collections.Generic;
using System.Linq;

namespace InfoPack.Core;

public static class ItemWiki
{
    public static SortedDictionary<int, WikiEntry> Build(GameTables tables, IGameText text)
    {
        // The first row of each positive id counts; later repeats are ignored.
        var rows = new Dictionary<int, ItemRow>();
        foreach (var row in tables.Items)
            if (row.Id > 0) rows.TryAdd(row.Id, row);

        var uses = new Dictionary<int, List<ItemUse>>();
        var sources = new Dictionary<int, List<ItemSource>>();
        foreach (var recipe in tables.Production.Where(recipe => recipe.IsListed && !recipe.IsShredOnly))
        {
            var needs = Needs(recipe.Materials);
            foreach (var need in needs) Add(uses, need.ConfigId, new ItemUse.Bench(recipe.Product, needs));
            Add(sources, recipe.Product, new ItemSource.Bench(needs));
        }
        foreach (var recipe in tables.Cooking)
        {
            var needs = Needs(recipe.SpecificItems);
            foreach (var need in needs) Add(uses, need.ConfigId, new ItemUse.Cook(recipe.Dish, recipe.CookTime));
            foreach (int dish in recipe.Results.Distinct()) Add(sources, dish, new ItemSource.Cook(needs, recipe.CookTime));
        }
        var seeds = new Dictionary<int, int>();
        foreach (var row in rows.Values)
            if (row.PlantId > 0) seeds.TryAdd(row.PlantId, row.Id);
        foreach (var plant in tables.Plants.Values)
            if (seeds.TryGetValue(plant.Id, out int seed))
                foreach (int gain in plant.Gain.Distinct()) Add(sources, gain, new ItemSource.Plant(seed));
        foreach (var row in rows.Values)
            if (tables.ShredYields.TryGetValue(row.Id, out var yields))
                foreach (var yield in yields) Add(sources, yield.ConfigId, new ItemSource.Shred(row.Id, yield.Count));

        var found = FoundIn(tables, text);
        var products = tables.BrewProducts.Count > 0 ? tables.BrewProducts[0] : new int[0];
        var wiki = new SortedDictionary<int, WikiEntry>();
        foreach (var row in rows.Values)
        {
            var used = Of(uses, row.Id);
            if (row.CanBrew) used.Add(BrewMix.Of(row, tables.Brewing, products));
            var growth = row.IsSeed && tables.Plants.TryGetValue(row.PlantId, out var plant)
                ? new Growth(plant.GrowthTime, plant.HarvestTime, plant.LightNeed, plant.ColdResistance, plant.Gain, plant.SeedRate)
                : null;
            var entry = new WikiEntry(
                row.Stats.Any(stat => stat != 0) ? row.Stats.Select(stat => (double)stat).ToList() : null,
                row.ShelfLifeDays, row.RotProduct, row.Weight, row.TradeValue, used,
                Of(sources, row.Id),
                tables.ShredYields.GetValueOrDefault(row.Id) ?? new Yield[0],
                row.CutProduct, row.BurnValue, growth,
                Of(found, row.Id),
                FuelBurn.Of(row.BurnValue, tables.Fuel));
            if (!entry.IsEmpty) wiki[row.Id] = entry;
        }
        return wiki;
    }

    /// <summary>
    /// Item id to the named loot furniture whose groups list it. A furniture without a name is
    /// left out, since the page would show an empty label.
    /// </summary>
    private static Dictionary<int, List<LootSource>> FoundIn(GameTables tables, IGameText text)
    {
        var placed = tables.Placements.ToLookup(place => place.FurnitureId, place => place.PlaceId);
        var found = new Dictionary<int, List<LootSource>>();
        foreach (var furniture in tables.LootFurniture)
        {
            var items = furniture.Groups.SelectMany(group => tables.LootGroups.GetValueOrDefault(group) ?? new int[0])
                .Distinct().ToList();
            string name = text.FurnitureName(furniture.Id)?.Trim();
            if (items.Count == 0 || string.IsNullOrEmpty(name)) continue;
            var places = placed[furniture.Id].Select(text.PlaceName)
                .Where(place => !string.IsNullOrWhiteSpace(place)).Select(place => place.Trim()).Distinct().ToList();
            var source = new LootSource(name, places);
            foreach (int item in items) Add(found, item, source);
        }
        return found;
    }

    /// <summary>Each material once, counted by how often the recipe lists it, in first-seen order.</summary>
    private static List<Ingredient> Needs(IEnumerable<int> materials) =>
        materials.GroupBy(id => id).Select(group => new Ingredient(group.Key, group.Count())).ToList();

    private static List<T> Of<T>(Dictionary<int, List<T>> lists, int id) =>
        lists.TryGetValue(id, out var list) ? list : new List<T>();

    private static void Add<T>(Dictionary<int, List<T>> lists, int id, T value)
    {
        if (!lists.TryGetValue(id, out var list)) lists[id] = list = new List<T>();
        list.Add(value);
    }
}
