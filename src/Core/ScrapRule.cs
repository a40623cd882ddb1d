/*
 * Finds items whose only sensible use is shredding. ScrapOnly first builds the set of items
 * consumed by recipes and a lookup from item id to trade value. For each item outside the
 * aid-demand set it sums the trade value of that item's shred yields with ScrapValue. It then lets
 * IsScrapOnly decide and returns the passing ids in sorted order. Every method reads only its
 * arguments.
 */
using System.Collections.Generic;
using System.Linq;

namespace InfoPack.Core
{
    // What counts as scrap: shreddable items no recipe consumes, worth no more
    // than their shredded yield. Pure over compiled tables.
    public static class ScrapRule
    {
        private const int CategoryNone = 0;
        private const int CategoryElectrical = 4;
        private const int CategoryDailyGoods = 5;
        private const int CategoryMaterial = 9;

        public static SortedSet<int> ScrapOnly(GameTables tables)
        {
            HashSet<int> materials = RecipeMaterials(tables.Production, tables.Cooking);
            // Grouping first keeps ToDictionary from throwing on repeated ids; the first row's
            // trade value wins.
            Dictionary<int, int> trade = tables.Items
                .GroupBy(item => item.Id)
                .ToDictionary(group => group.Key, group => group.First().TradeValue);

            SortedSet<int> result = new();
            foreach (ItemRow item in tables.Items)
            {
                // Items in the aid-demand set are never reported as scrap.
                if (tables.AidDemandItems.Contains(item.Id))
                {
                    continue;
                }
                // An item with no shred entry gets an empty list and a scrap value of 0, so it
                // passes only with a trade value of 0 or less.
                IReadOnlyList<Yield> yields = tables.ShredYields.TryGetValue(item.Id, out IReadOnlyList<Yield> shredded)
                    ? shredded
                    : new List<Yield>();
                if (IsScrapOnly(item, materials.Contains(item.Id), ScrapValue(yields, trade)))
                {
                    result.Add(item.Id);
                }
            }
            return result;
        }

        public static bool IsScrapOnly(
            ItemRow item,
            bool isRecipeMaterial,
            int scrapValue)
        {
            // Each check below can only reject; an item must clear all of them to count as scrap.
            if (!item.IsShreddable || isRecipeMaterial)
            {
                return false;
            }
            // Any category outside these four is rejected.
            if (item.Category is not (CategoryNone or CategoryElectrical
                                          or CategoryDailyGoods or CategoryMaterial))
            {
                return false;
            }
            if (item.IsEdible || item.IsUsable || item.IsBurnable || item.CanBrew)
            {
                return false;
            }
            if (item.IsSeed || item.IsTrap || item.PlacesFurniture)
            {
                return false;
            }
            // A tie passes: trade value 10 against a yield worth 10 counts as scrap.
            return item.TradeValue <= scrapValue;
        }

        // Every item that a non-shred production recipe or a cooking recipe consumes.
        public static HashSet<int> RecipeMaterials(
            IEnumerable<ProductionRecipe> production,
            IEnumerable<CookingRecipe> cooking)
        {
            HashSet<int> materials = new();
            foreach (ProductionRecipe recipe in production)
            {
                // Shred-only recipes are skipped; otherwise every item fed into a shred recipe
                // would count as a material and could never be scrap.
                if (!recipe.IsShredOnly)
                {
                    materials.UnionWith(recipe.Materials);
                }
            }
            foreach (CookingRecipe recipe in cooking)
            {
                materials.UnionWith(recipe.SpecificItems);
            }
            return materials;
        }

        public static int ScrapValue(
            IReadOnlyList<Yield> yields,
            IReadOnlyDictionary<int, int> tradeValues)
        {
            int total = 0;
            foreach (Yield yield in yields)
            {
                // Yields with a count of zero or less, or with an id missing from tradeValues, add
                // nothing; two of an item worth 3 add 6.
                if (yield.Count > 0 && tradeValues.TryGetValue(yield.ConfigId, out int value))
                {
                    total += value * yield.Count;
                }
            }
            return total;
        }
    }
}
