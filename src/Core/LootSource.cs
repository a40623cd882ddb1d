/*
 * Pairs a furniture name with the places where it holds loot.
 */
namespace InfoPack.Core;

public sealed record LootSource
(
    string Furniture,
    IReadOnlyList<string> Places
);
