/*
 * Holds the game's resolved tables as one immutable record for the rest of the add-on. The
 * positional lists and maps must be passed in. The optional extras fall back to empty collections,
 * the default brewing rules and no fuel rates when left unset.
 */
using System;
using System.Collections.Generic;

namespace InfoPack.Core;

/// <summary>The resolved game data; each collection is a snapshot copy of the game's own tables</summary>
public sealed record GameTables(
    IReadOnlyList<ItemRow> Items,
    IReadOnlyList<ProductionRecipe> Production,
    IReadOnlyList<CookingRecipe> Cooking,
    IReadOnlyList<IReadOnlyList<int>> BrewProducts,
    IReadOnlyDictionary<int, IReadOnlyList<Yield>> ShredYields,
    IReadOnlyList<TalentRow> Talents,
    IReadOnlyDictionary<int, float> BuffDurations,
    IReadOnlyDictionary<int, PlantRow> Plants,
    IReadOnlyList<LootFurniture> LootFurniture,
    IReadOnlyDictionary<int, IReadOnlyList<int>> LootGroups,
    IReadOnlyList<Placement> Placements)
{
    /// <summary>
    /// Like the other init properties, this can only be given in an object initializer or
    /// with-expression, and it stays empty otherwise.
    /// </summary>
    public IReadOnlyCollection<int> AidDemandItems { get; init; } = new HashSet<int>();

    /// <summary>
    /// Int-keyed strings, empty unless supplied.
    /// </summary>
    public IReadOnlyDictionary<int, string> TrapBait { get; init; } = new Dictionary<int, string>();

    /// <summary>Memory module item id -> talent id; empty by default</summary>
    public IReadOnlyDictionary<int, int> RobotModules { get; init; } = new Dictionary<int, int>();

    /// <summary>Brewing constants; <see cref="BrewRules.Default"/> unless set</summary>
    public BrewRules Brewing { get; init; } = BrewRules.Default;

    /// <summary>Fuel burn-window inputs (<see cref="FuelBurn.Of"/>); <see cref="FuelRates.None"/> unless set</summary>
    public FuelRates Fuel { get; init; } = FuelRates.None;
}
