/*
 * Turns a fuel's burn value into shortest and longest burn times for each station chain. Of builds
 * every chain's span through Span, which discounts each sampled rate by the chain's saving, drops
 * non-positive rates and keeps the minimum and maximum rounded durations.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace InfoPack.Core;

/// <summary>The burn window per chain, computed from burn value and the sampled rates<para>
/// burnValue / (rate * (1 - saving)) for cooking, burnValue / (rate * (1 - saving)) *
/// 600 for heaters and generators</para></summary>
public static class FuelBurn
{
    public const int ElectricalSeconds = 600;

    public static BurnTimes? Of(int burnValue, FuelRates rates)
    {
        if (burnValue <= 0)
            return null;
        var burnTimes = new BurnTimes(
            Span(burnValue, rates.Cooking, rates.CookingSaving, 1),
            Span(burnValue, rates.Heaters, 0f, ElectricalSeconds),
            Span(burnValue, rates.Generators, rates.GeneratorSaving, ElectricalSeconds));
        // Null only when none of the three chains has a positive rate.
        return burnTimes.Cooking == null && burnTimes.Heater == null && burnTimes.Generator == null
            ? null
            : burnTimes;
    }

    private static BurnSpan? Span(int burnValue, IReadOnlyList<float> rates, float saving, int secondsPerRate)
    {
        // Example: burn value 300, rate 2, no saving and 600 seconds per rate gives 300 / 2 * 600
        // = 90000; halves round away from zero.
        var times = rates.Select(rate => rate * (1f - saving))
            .Where(rate => rate > 0f)
            .Select(rate => (int) Math.Round((double) burnValue / rate * secondsPerRate, MidpointRounding.AwayFromZero))
            .ToList();
        return times.Count == 0 ? null : new BurnSpan(times.Min(), times.Max());
    }
}
