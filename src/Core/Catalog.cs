/*
 * Immutable rows that carry plant, loot furniture, placement and talent data as plain ids and
 * numbers, with record equality and no other behaviour.
 */
using System.Collections.Generic;

namespace InfoPack.Core;

public readonly record struct Yield(int ConfigId, int Count);

/// <summary>A plant row, already reduced to what the panels read.</summary>
public sealed record PlantRow(int Id, int GrowthTime, int HarvestTime,
    int LightNeed, int ColdResistance, IReadOnlyList<int> Gain, float SeedRate);

public sealed record LootFurniture(int Id, IReadOnlyList<int> Groups);

public readonly record struct Placement(int FurnitureId, int PlaceId);

public sealed record TalentRow(int Id, int Type, int BuffId);
