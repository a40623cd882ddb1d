/*
 * WikiEntry holds the item facts parsed from one wiki page. IsEmpty reports whether every section
 * is absent. ReferencedItems gathers the ids of other items named by the rot and cut products,
 * uses, sources, shred yields and growth gains. Two private Referenced overloads turn each use or
 * source variant into ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace InfoPack.Core;

/// <summary>
/// 从内置 wiki 页面渲染后文本中提取出来的条目数据。
/// 数组字段与数值字段仅在页面列出了对应小节时存在;
/// 该类型基本上没有对空值进行处理，请自行在实例化前检查。
/// </summary>
public sealed record WikiEntry(
    IReadOnlyList<double> Effects,
    int ShelfLifeDays,
    int RotProduct,
    int Weight,
    int TradeValue,
    IReadOnlyList<ItemUse> Uses,
    IReadOnlyList<ItemSource> Sources,
    IReadOnlyList<Yield> Shred,
    int CutProduct,
    int BurnValue,
    Growth Growth,
    IReadOnlyList<LootSource> FoundIn,
    BurnTimes Burn = null)
{
    /// <summary>
    /// True only if every field is zero, null or empty. An empty but non-null Effects list counts
    /// as data. Burn is not checked. Uses, Sources, Shred and FoundIn must be non-null, because
    /// Count is read directly.
    /// </summary>
    public bool IsEmpty =>
        Effects == null && ShelfLifeDays == 0 && RotProduct == 0 && Weight == 0 && TradeValue == 0 &&
        Uses.Count == 0 && Sources.Count == 0 && Shred.Count == 0 && CutProduct == 0 && BurnValue == 0 &&
        Growth == null && FoundIn.Count == 0;

    /// <summary>
    /// 条目里引用的所有物品 id(未去重,只保留大于 0 的 id)。
    /// 从现有字段派生而不额外存一份,免得出现两个来源的引用数据。
    /// </summary>
    public IEnumerable<int> ReferencedItems()
    {
        // Both ids are added even when they are 0; for example, RotProduct 0 and CutProduct 17
        // leave only 17 after the final filter.
        var refs = new List<int> { RotProduct, CutProduct };
        foreach (var use in Uses) refs.AddRange(Referenced(use));
        foreach (var source in Sources) refs.AddRange(Referenced(source));
        refs.AddRange(Shred.Select(shred => shred.ConfigId));
        if (Growth != null) refs.AddRange(Growth.Gain);
        // Duplicates stay, so an id found in both Uses and Sources is returned twice.
        return refs.Where(id => id > 0);
    }

    /// <summary>
    /// A Bench use yields each ingredient id, then its product. A Brew use contributes only when
    /// Alone is set. Any unlisted subtype throws, so a new ItemUse variant needs a case here.
    /// </summary>
    private static IEnumerable<int> Referenced(ItemUse use) => use switch
    {
        ItemUse.Bench bench => bench.Needs.Select(need => need.ConfigId).Append(bench.Product),
        ItemUse.Cook cook => new[] { cook.Dish },
        ItemUse.Brew brew => brew.Alone == null ? Array.Empty<int>() : new[] { brew.Alone.Product },
        _ => throw new InvalidOperationException($"unhandled item use {use}")
    };

    /// <summary>
    /// A source gives ingredient ids, the seed, or the shredded item. An unknown subtype throws, as
    /// it does for uses.
    /// </summary>
    private static IEnumerable<int> Referenced(ItemSource source) => source switch
    {
        ItemSource.Bench bench => bench.Needs.Select(need => need.ConfigId),
        ItemSource.Cook cook => cook.Needs.Select(need => need.ConfigId),
        ItemSource.Plant plant => new[] { plant.Seed },
        ItemSource.Shred shred => new[] { shred.From },
        _ => throw new InvalidOperationException($"unhandled item source {source}")
    };
}
