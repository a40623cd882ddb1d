/*
 * Holds a crop's growth and harvest times, needs, yields and seed rate.
 */
namespace InfoPack.Core;

public sealed record Growth
(
    int Seconds,
    int HarvestSeconds,
    int LightNeed,
    int ColdResistance,
    IReadOnlyList<int> Gain,
    float SeedRate
);
