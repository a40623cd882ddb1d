/*
 * Tests for ItemWiki.Build over a tiny hand-made table set: uses, sources, found-in and which
 * items are left out.
 */
using InfoPack.Core;
using Xunit;

namespace InfoPack.Tests;

/// <summary>
/// Builds the wiki once from the hand-made tables and checks it against results that can be traced
/// by hand through those tables.
/// </summary>
public class ItemWikiTests
{
    /// <summary>
    /// Only furniture 100 to 102 and places 500, 501 and 503 have names. Furniture 101's name is a
    /// single space and 102's ends in a space, so the found-in test also covers blank names and
    /// trimming.
    /// </summary>
    private sealed class FakeText : IGameText
    {
        public string Description(int itemId) => "";
        public string ItemName(int itemId) => "";
        public string FurnitureName(int id) => id switch { 100 => "Cabinet", 101 => " ", 102 => "Crate ", _ => "" };
        public string PlaceName(int id) => id switch { 500 => "Harbor", 501 => "Mall", 503 => "Dock", _ => "" };
        public string LocalText(string key) => "";
        public bool IsChinese() => false;
    }

    /// <summary>
    /// Only the id, the brew flag, the plant id and the first two of the five floats vary. The
    /// plant id also sets its flag when above zero, and every other field is fixed.
    /// </summary>
    private static ItemRow Row(int id, bool brew = false, int plant = 0, float taste = 0) =>
        new(id, 0, 0, false, false, false, false, brew, plant > 0, false, false, new[] { taste, taste, 0f, 0f, 0f }, PlantId: plant);

    // 1 and 5 brew; 6 is the seed of plant 7; 8 is in loot only; 9 comes from every kind of source;
    // 50 has nothing, and its second row is ignored.
    private static readonly GameTables Tables = new(
        new[] { Row(1, brew: true, taste: 10), Row(2), Row(3), Row(4), Row(5, brew: true, taste: 4), Row(6, plant: 7),
            Row(8), Row(9), Row(50), Row(50, taste: 1) },
        new[] { new ProductionRecipe(new[] { 1, 2, 1 }, false, 9), new ProductionRecipe(new[] { 1 }, true, 11),
            new ProductionRecipe(new[] { 1 }, false, 12, IsListed: false) },
        new[] { new CookingRecipe(1, new[] { 1, 3 }, 9, 9, 0, 21, CookTime: 60) },
        new[] { new[] { 30, 31, 32 }, new[] { 40 } },
        new Dictionary<int, IReadOnlyList<Yield>> { [4] = new[] { new Yield(9, 3) } },
        new TalentRow[0], new Dictionary<int, float>(),
        new Dictionary<int, PlantRow> { [7] = new(7, 100, 20, 1, 2, new[] { 9, 9 }, 0.5f) },
        new[] { new LootFurniture(100, new[] { 1, 2 }), new LootFurniture(101, new[] { 1 }), new LootFurniture(102, new[] { 3 }) },
        new Dictionary<int, IReadOnlyList<int>> { [1] = new[] { 9 }, [2] = new[] { 9, 8 }, [3] = new[] { 8 } },
        new[] { new Placement(100, 500), new Placement(100, 501), new Placement(100, 500), new Placement(100, 502),
            new Placement(102, 503) });

    private static readonly SortedDictionary<int, WikiEntry> Wiki = ItemWiki.Build(Tables, new FakeText());

    /// <summary>
    /// Items[id - 1] finds the right row only for ids 1 to 6, since no row has id 7. The expected
    /// brew use comes from BrewMix.Of itself, so the tests check where a brew use appears, not its
    /// values.
    /// </summary>
    private static ItemUse.Brew Brew(int id) => BrewMix.Of(Tables.Items[id - 1], Tables.Brewing, new[] { 30, 31, 32 });

    [Fact]
    public void UsesListBenchThenCookThenBrew()
    {
        // Recipe [1, 2, 1] becomes the counted needs 1×2 and 2×1. The recipe whose flag is true
        // and the unlisted one add no bench use.
        Assert.Collection(Wiki[1].Uses,
            use =>
            {
                var bench = Assert.IsType<ItemUse.Bench>(use);
                Assert.Equal(9, bench.Product);
                Assert.Equal(new[] { new Ingredient(1, 2), new Ingredient(2, 1) }, bench.Needs);
            },
            use => Assert.Equal(new ItemUse.Cook(9, 60), use),
            use => Assert.Equal(Brew(1), use));
        Assert.Equal(new ItemUse[] { Brew(5) }, Wiki[5].Uses);
    }

    [Fact]
    public void SourcesListBenchCookPlantAndShred()
    {
        // Seed 6 reaches item 9 through plant 7, whose two 9s still give one Plant source.
        // Shredding item 4 gives the yield of 3 from the entry keyed 4.
        Assert.Collection(Wiki[9].Sources,
            source => Assert.Equal(new[] { new Ingredient(1, 2), new Ingredient(2, 1) }, Assert.IsType<ItemSource.Bench>(source).Needs),
            source =>
            {
                var cook = Assert.IsType<ItemSource.Cook>(source);
                Assert.Equal(new[] { new Ingredient(1, 1), new Ingredient(3, 1) }, cook.Needs);
                Assert.Equal(60, cook.Seconds);
            },
            source => Assert.Equal(new ItemSource.Plant(6), source),
            source => Assert.Equal(new ItemSource.Shred(4, 3), source));
        Assert.Equal(new[] { new Yield(9, 3) }, Wiki[4].Shred);
        Assert.Equal(100, Wiki[6].Growth.Seconds);
    }

    [Fact]
    public void FoundInNamesFurnitureAndItsPlaces()
    {
        // Item 9 sits in loot tables 1 and 2, so furniture 100 and 101 hold it, but 101 is dropped
        // for its blank name. Furniture 100's places 500, 501, 500 and 502 come out as Harbor,Mall
        // once the duplicate and the nameless 502 go.
        Assert.Equal(new[] { "Cabinet: Harbor,Mall" }, Wiki[9].FoundIn.Select(Found));
        Assert.Equal(new[] { "Cabinet: Harbor,Mall", "Crate: Dock" }, Wiki[8].FoundIn.Select(Found));
    }

    /// <summary>
    /// Id 7 is only a plant id with no row, and neither row of 50 gives anything, so neither id is
    /// a key.
    /// </summary>
    [Fact]
    public void ItemsWithNothingToShowAreLeftOut() =>
        Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 8, 9 }, Wiki.Keys);

    private static string Found(LootSource source) => source.Furniture + ": " + string.Join(",", source.Places);
}
