/*
 * Settings that BrewMix reads to place a brew on its tier ladder and to size a bottle.
 */
namespace InfoPack.Core;

/// <summary>Where a brew's tier lines fall, and how much satiety goes into a bottle.</summary>
/// <param name="TierP1">The quality score at which P1 starts.</param>
/// <param name="TierP2">The quality score at which P2 starts.</param>
/// <param name="SatietyPerBottle">How much satiety goes into one bottle. Zero falls back to 25.</param>
public sealed record BrewRules(float TierP1, float TierP2, float SatietyPerBottle)
{
    /// <summary>
    /// The fallback BrewMix uses when a rule's tier lines are not rising or its bottle satiety is
    /// not positive.
    /// </summary>
    public static readonly BrewRules Default = new BrewRules(0f, 0.5f, 25f);
}
