/*
 * Works out how many more of each item the open relief requests still need. It writes those
 * counts, the craved foods and the untried foods into one JSON object.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace InfoPack.Core;

public readonly record struct AidDemand(int Kind, int ItemId, int Need, int Paid)
{
    public const int ItemKind = 0;
    /// <summary>
    /// Never negative: Need 5 with Paid 7 gives 0, and Need 5 with Paid 2 gives 3.
    /// </summary>
    public int Left => Math.Max(0, Need - Paid);
}

    public static class Wanted
    {
        public static SortedDictionary<int, int> AidNeeds(
            IEnumerable<AidDemand> demands,
            IEnumerable<int> itemIds,
            Func<int, int, bool> matches)
        {
            List<AidDemand> itemDemands = demands
                .Where(demand => demand.Kind == AidDemand.ItemKind && demand.ItemId > 0 && demand.Left > 0)
                .ToList();
            SortedDictionary<int, int> needed = new SortedDictionary<int, int>();
            if (itemDemands.Count == 0) return needed;
            foreach (int itemId in itemIds.Distinct())
            {
                // One demand can count toward several item ids if matches accepts it for each of
                // them. Two matching demands with 3 and 4 left give 7.
                int left = itemDemands.Where(demand => matches(demand.ItemId, itemId)).Sum(demand => demand.Left);
                if (left > 0) needed[itemId] = left;
            }
            return needed;
        }

        public static string ToJson(IEnumerable<int> wish, IReadOnlyDictionary<int, int> aid, IEnumerable<int> untried)
        {
            // JSON object keys must be strings, so item ids are quoted. wish and untried are
            // deduplicated and sorted, and aid is sorted by id.
            return "{\"wish\":" + List(wish) +
                   ",\"aid\":{" + string.Join(",", aid.OrderBy(pair => pair.Key).Select(pair =>
                       "\"" + Number(pair.Key) + "\":" + Number(pair.Value))) + "},\"untried\":" + List(untried) + "}";
        }

        private static string List(IEnumerable<int> ids)
        {
            return "[" + string.Join(",", ids.Distinct().OrderBy(id => id).Select(Number)) + "]";
        }

        private static string Number(int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
