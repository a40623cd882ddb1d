/*
 * Estimates how long stored food lasts: SatietyById maps food item ids to their first stat,
 * Satiety sums that over stack counts, Days divides by daily drain, and StatsJson appends the
 * rounded result to a rates object.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace InfoPack.Core
{
    public static class FoodForecast
    {
        private const float HoursPerDay = 24f;
        private const int FoodCategory = 1;

        public static Dictionary<int, float> SatietyById(IEnumerable<ItemRow> items)
        {
            var byId = new Dictionary<int, float>();
            foreach (var item in items)
            {
                // Only food-category items with a positive first stat are kept, and on duplicate
                // ids the first row wins.
                if (item.Category == FoodCategory && item.Stats.Count > 0 && item.Stats[0] > 0f)
                    byId.TryAdd(item.Id, item.Stats[0]);
            }
            return byId;
        }

        public static float Satiety(Dictionary<int, int> counts, IReadOnlyDictionary<int, float> satietyById)
        {
            double total = 0;
            foreach (var stack in counts)
                total += satietyById.TryGetValue(stack.Key, out var value) ? value * stack.Value : 0f;
            return (float)total;
        }

        public static float? Days(float satiety, float? drainPerHour) =>
            drainPerHour is > StatDrain.MinimumDrop ? satiety / (drainPerHour.Value * HoursPerDay) : null;

        public static string StatsJson(string rates, float? days) =>
            "{\"rates\":" + rates
            + (days is { } value ? ",\"food\":" + Math.Round(value, 1).ToString(CultureInfo.InvariantCulture) : "")
            + "}";
    }
}
