/*
 * Turns talent rows into a sorted map from talent id to a short badge that shows how long its buff
 * lasts. Map keeps only planning cards with positive ids and looks up each card's buff length.
 * Classify sorts that length into one of the three PlanDuration cases. Badge turns the case into
 * text through Length, and permanent cards are left out of the map. Nothing is cached between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace InfoPack.Core
{
    // How long a planning talent's buff lasts. Timed - a finite length above one
    // second. OneOff - exactly one. Permanent - no buff length, or any other value.
    public abstract record PlanDuration
    {
        /// <summary>
        /// A private constructor means only the nested records can derive, so the three cases form
        /// a closed set for the switch in Badge.
        /// </summary>
        private PlanDuration()
        {
        }

        public sealed record Timed(double Seconds) : PlanDuration;

        public sealed record OneOff : PlanDuration;

        public sealed record Permanent : PlanDuration;
    }

    public static class PlanBadges
    {
        // Talent kind 2 is a planning card.
        public const int PlanningCardType = 2;

        public const string OneOffBadge = "1x";

        private const float OneOffDuring = 1f;
        private const double SecondsPerMinute = 60;
        private const double SecondsPerHour = 3600;
        private const double SecondsPerDay = 86400;

        public static SortedDictionary<int, string> Map(
            IEnumerable<TalentRow> talents,
            IReadOnlyDictionary<int, float> buffDurations)
        {
            SortedDictionary<int, string> result = new();
            foreach (TalentRow talent in talents)
            {
                if (talent.Id <= 0 || talent.Type != PlanningCardType)
                {
                    continue;
                }
                // A buff id of zero or below, or one missing from buffDurations, passes null,
                // which Classify turns into Permanent, so the talent gets no entry.
                string badge = Badge(Classify(
                    talent.BuffId > 0 && buffDurations.TryGetValue(talent.BuffId, out float during)
                        ? during
                        : null));
                if (badge != null)
                {
                    // Indexer assignment means a repeated talent id keeps the badge of its last
                    // row.
                    result[talent.Id] = badge;
                }
            }
            return result;
        }

        // null is a talent without a known buff length.
        public static PlanDuration Classify(float? buffDuring)
        {
            // Null becomes -1, which fails both tests below and ends as Permanent.
            float usable = buffDuring ?? -1;
            // Positive infinity passes the first test but not the finite one and falls to Permanent.
            if (usable > OneOffDuring && float.IsFinite(usable))
            {
                return new PlanDuration.Timed(usable);
            }
            // Exact equality with 1: a length of 0.5, 0 or NaN gives Permanent.
            return usable == OneOffDuring
                ? new PlanDuration.OneOff()
                : new PlanDuration.Permanent();
        }

        // Permanent buffs get no badge.
        public static string Badge(PlanDuration duration) => duration switch
        {
            PlanDuration.Timed timed => Length(timed.Seconds),
            PlanDuration.OneOff => OneOffBadge,
            PlanDuration.Permanent => null,
            _ => throw new InvalidOperationException("unhandled plan duration " + duration),
        };

        // Whole days from two days up, whole hours, else minutes rounded up.
        public static string Length(double seconds)
        {
            // 172800 gives "2d", but 86400 gives "24h" because the day form needs at least two
            // days.
            if (seconds >= 2 * SecondsPerDay && seconds % SecondsPerDay == 0)
            {
                return Whole(seconds / SecondsPerDay) + "d";
            }
            if (seconds >= SecondsPerHour && seconds % SecondsPerHour == 0)
            {
                return Whole(seconds / SecondsPerHour) + "h";
            }
            // 90 gives ceil(1.5) = "2m", 5400 is not a whole hour and gives "90m", and 1.5 gives
            // "1m".
            return Whole(Math.Ceiling(seconds / SecondsPerMinute)) + "m";
        }

        private static string Whole(double value) =>
            value.ToString("0", CultureInfo.InvariantCulture);
    }
}
