/*
 * Records per-appliance fuel consumption rates with their saving factors, and the shortest and
 * longest burn duration for each appliance type.
 */
using System;
using System.Collections.Generic;

namespace InfoPack.Core
{
    public sealed record FuelRates(
        IReadOnlyList<float> Cooking,
        float CookingSaving,
        IReadOnlyList<float> Heaters,
        IReadOnlyList<float> Generators,
        float GeneratorSaving)
    {
        /// <summary>
        /// An empty instance with no rates and zero savings.
        /// </summary>
        public static readonly FuelRates None =
            new(Array.Empty<float>(), 0f, Array.Empty<float>(), Array.Empty<float>(), 0f);
    }

    public sealed record BurnSpan(int Shortest, int Longest);

    public sealed record BurnTimes(BurnSpan Cooking, BurnSpan Heater, BurnSpan Generator);
}
