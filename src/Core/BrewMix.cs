/*
 * Rates a single brew ingredient as if it were brewed alone, giving its summed stats and, when it
 * has satiety, its quality, product and items per bottle.
 */
namespace InfoPack.Core;

/// <summary>
///     Sums a brew ingredient's first two stats over its use times.
/// </summary>
public static class BrewMix
{
    public static ItemUse.Brew Of(ItemRow item, BrewRules rules, IReadOnlyList<int> products)
    {
        // A use count of zero or less is treated as one.
        int times = Math.Max(item.UseTimes, 1);
        double satiety = Math.Max(Stat(item, 0), 0d) * times;
        double mood = Stat(item, 1) * times;

        // With no satiety there is no quality ratio to divide out, so no BrewAlone is given.
        if (satiety <= 0d)
        {
            return new ItemUse.Brew(satiety, mood, null);
        }

        double quality = mood / satiety;
        var alone = new BrewAlone(quality, Product(quality, rules, products), ItemsPerBottle(satiety, rules.SatietyPerBottle));

        return new ItemUse.Brew(satiety, mood, alone);
    }

    /// <summary>
    ///     Which product a quality lands on. Both tier lines are inclusive at their boundary.
    /// </summary>
    private static int Product(double quality, BrewRules rules, IReadOnlyList<int> products)
    {
        // Both lines fall back together unless TierP2 is above TierP1, so one bad value never
        // pairs with a good one.
        float first = rules.TierP2 > rules.TierP1 ? rules.TierP1 : BrewRules.Default.TierP1;
        float second = rules.TierP2 > rules.TierP1 ? rules.TierP2 : BrewRules.Default.TierP2;

        int tier = quality < first ? 0 : quality < second ? 1 : 2;

        // A tier past the list's end uses its last product; an empty list or a negative id gives
        // 0.
        return products.Count == 0 ? 0 : Math.Max(products[Math.Min(tier, products.Count - 1)], 0);
    }

    private static int ItemsPerBottle(double satiety, float perBottle)
    {
        float step = perBottle > 0f ? perBottle : BrewRules.Default.SatietyPerBottle;

        // Example: 25 per bottle over 10 satiety is 2.5, rounded up to 3; the small subtraction
        // keeps a result a hair above a whole number from rounding up one extra.
        return Math.Max(1, (int)Math.Ceiling(step / satiety - 1e-6));
    }

    private static double Stat(ItemRow item, int index)
    {
        return index < item.Stats.Count ? item.Stats[index] : 0f;
    }
}
