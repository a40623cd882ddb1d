/*
 * Maps each brewed product id to its rank within its recipe, keeping only ids whose rank every
 * recipe agrees on.
 */
namespace InfoPack.Core;

/// <summary>Where a brew falls in a recipe's quality ladder.</summary>
/// <param name="Rank">1 is the lowest tier, 2 the middle one and 3 the best.</param>
/// <param name="Of">How many tiers the recipe has.</param>
public readonly record struct BrewTier(int Rank, int Of);

/// <summary>Which brews a recipe makes, and where each falls in its recipe's tier order.</summary>
public static class BrewTiers
{
    /// <summary>
    /// Caps both how many products a recipe lists as tiers and the Of value of each tier.
    /// </summary>
    public const int MaxTiers = 3;

    /// <summary>The tier of every item id that some recipe makes.</summary>
    /// <param name="productLists">One entry per recipe, each holding its product ids from the lowest tier to the best.</param>
    /// <remarks>
    ///     Recipes with one product make no tier lines, so they are left out; only the first <see cref="MaxTiers" />
    ///     products of a recipe are counted. A product that two recipes put in different tiers has no single tier,
    ///     so it is left out as well.
    /// </remarks>
    public static IReadOnlyDictionary<int, BrewTier> Map(IEnumerable<IReadOnlyList<int>> productLists)
    {
        var tiers = new Dictionary<int, BrewTier>();
        var shared = new HashSet<int>();

        foreach (IReadOnlyList<int> products in productLists)
        {
            // A recipe with four products still counts as three tiers, and its fourth product is
            // never mapped.
            int count = Math.Min(products.Count, MaxTiers);
            if (count < 2)
            {
                continue;
            }

            for (int index = 0; index < count; index++)
            {
                int id = products[index];
                var tier = new BrewTier(index + 1, count);

                // A non-positive id is skipped, but its place still counts, so the next product
                // keeps its rank.
                if (id <= 0)
                {
                    continue;
                }

                // Example: recipes [5,6,7] and [6,8] put 6 at 2 of 3 and 1 of 2, so 6 is marked
                // shared; meeting the same tier again is not a conflict.
                if (tiers.TryGetValue(id, out BrewTier existing) && existing != tier)
                {
                    shared.Add(id);
                }

                // Written even when shared, so later recipes still compare against a value.
                tiers[id] = tier;
            }
        }

        // Removal waits until every recipe is read, so a later recipe cannot add a shared id back.
        foreach (int id in shared)
        {
            tiers.Remove(id);
        }

        return tiers;
    }
}
