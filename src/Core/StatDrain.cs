/*
 * Keeps stat readings stamped in game-seconds and works out how fast each stat falls. Add copies
 * each snapshot into a pooled dictionary, clears the list when time goes backwards and trims old
 * readings through DropOld. PerHour adds up only the falls between neighbouring readings and
 * divides by the span of the whole list. Rate adds the hours left from the latest value, and
 * ToJson formats those results. Version changes on every add or clear so callers can see when
 * output may differ.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace InfoPack.Core
{
    // Stat trend from recent readings: a game-time ring, the walk that sums each
    // reading's fall per stat and ignores rises, the rate over the whole ring, and
    // the hours left. Pure: reads only its own readings.
    public sealed class StatDrain
    {
        // An hour in game-seconds.
        private const float SecondsPerHour = 3600;
        /// <summary>
        /// Caps the list length even while every reading is still inside the window.
        /// </summary>
        private const int MaxReadings = 4000;

        // The ring length and the shortest span that yields a rate, in game-seconds.
        private readonly int _windowSeconds;
        private readonly int _minimumSeconds;

        // Readings ascend in time; their dictionaries are recycled.
        private readonly record struct Reading(
            int Seconds,
            Dictionary<int, float> Values);

        // Falls per hour at or below this are not reported.
        public const float MinimumDrop = 0.05f;

        private readonly List<Reading> _readings = new();
        /// <summary>
        /// Cleared dictionaries from dropped readings, reused by Add to avoid new allocations.
        /// </summary>
        private readonly Stack<Dictionary<int, float>> _spare = new();

        public StatDrain(int windowSeconds, int minimumSeconds)
        {
            _windowSeconds = windowSeconds;
            _minimumSeconds = minimumSeconds;
        }

        // Bumped on every added reading and every clear.
        public long Version { get; private set; }

        // A reading older than the last clears the ring; one at the same second
        // is ignored.
        public void Add(int gameSeconds, Dictionary<int, float> values)
        {
            if (_readings.Count > 0)
            {
                int last = _readings[_readings.Count - 1].Seconds;
                if (gameSeconds < last)
                {
                    // The new reading then starts a fresh list; Version rises once here and again
                    // below.
                    Clear();
                }
                else if (gameSeconds == last)
                {
                    // A second reading at the same game-second is dropped and Version does not
                    // change.
                    return;
                }
            }
            Dictionary<int, float> reading = _spare.Count > 0
                ? _spare.Pop()
                : new Dictionary<int, float>();
            // Values are copied, so the caller may reuse its dictionary; a reused dictionary
            // arrives empty, so only the stats in values appear.
            foreach (KeyValuePair<int, float> value in values)
            {
                reading[value.Key] = value.Value;
            }
            _readings.Add(new Reading(gameSeconds, reading));

            // Trimming runs after the add, so the new reading counts toward the cap and the
            // window.
            DropOld(gameSeconds);
            Version++;
        }

        // The ring's timestamps are absolute game-seconds; after a time change the
        // old ones would mislead the next trend.
        public void Reset() => Clear();

        public float? PerHour(int stat)
        {
            if (_readings.Count < 2)
            {
                return null;
            }
            // Readings strictly ascend, so with two or more the span is at least one second and
            // the division below is never by zero.
            int span = _readings[_readings.Count - 1].Seconds - _readings[0].Seconds;
            if (span < _minimumSeconds)
            {
                return null;
            }
            float total = 0;
            for (int index = 1; index < _readings.Count; index++)
            {
                // A stat missing from either reading of a pair adds nothing for that pair, yet the
                // span still covers the whole list.
                if (_readings[index - 1].Values.TryGetValue(stat, out float earlier)
                    && _readings[index].Values.TryGetValue(stat, out float later)
                    && later < earlier)
                {
                    total += earlier - later;
                }
            }
            // Readings at 0, 1800 and 3600 holding 10, 9 and 9.5 give one fall of 1 (the rise is
            // ignored) over one hour, so 1 per hour.
            return total / (span / SecondsPerHour);
        }

        public float? Latest(int stat) =>
            _readings.Count > 0 && _readings[_readings.Count - 1].Values.TryGetValue(stat, out float value)
                ? value
                : null;

        public bool Rate(int stat, out float perHour, out float hoursLeft)
        {
            float? perHourOrNull = PerHour(stat);
            float? latest = Latest(stat);
            perHour = 0;
            hoursLeft = 0;
            // The pattern is true for null and for any rate at or below MinimumDrop, so a true
            // result always has a positive divisor below.
            if (perHourOrNull is not > MinimumDrop || latest == null)
            {
                return false;
            }
            perHour = perHourOrNull.Value;
            // A latest value of 12 at 3 per hour leaves 4 hours; a negative latest value is
            // clamped to 0 hours.
            hoursLeft = Math.Max(0, latest.Value) / perHourOrNull.Value;
            return true;
        }

        // Only falls beyond the floor.
        public string ToJson(IEnumerable<int> stats)
        {
            List<string> pairs = new();
            // Distinct ids in ascending order keep the JSON stable for the same readings.
            foreach (int stat in stats.Distinct().OrderBy(stat => stat))
            {
                if (Rate(stat, out float perHour, out float hoursLeft))
                {
                    // Each entry reads like "3":[1.25,4.5], holding the rate per hour and then the
                    // hours left.
                    pairs.Add("\"" + stat.ToString(CultureInfo.InvariantCulture)
                        + "\":[" + Number(perHour) + "," + Number(hoursLeft) + "]");
                }
            }
            return "{" + string.Join(",", pairs) + "}";
        }

        // Two decimals, as shown.
        public static double Rounded(float value) => Math.Round(value, 2);

        private void DropOld(int now)
        {
            // At least two readings are always kept. With a window of 3600 at now 5000 and
            // readings at 0, 1000 and 2000, only 0 is dropped, so the oldest kept reading reaches
            // just past the window edge.
            while (_readings.Count > 2
                && (now - _readings[1].Seconds >= _windowSeconds || _readings.Count > MaxReadings))
            {
                // The oldest reading's dictionary goes back to the pool before the reading is
                // removed.
                Spare(_readings[0].Values);
                _readings.RemoveAt(0);
            }
        }

        private void Clear()
        {
            foreach (Reading reading in _readings)
            {
                Spare(reading.Values);
            }
            _readings.Clear();
            Version++;
        }

        private void Spare(Dictionary<int, float> values)
        {
            // Cleared before pooling so a reused dictionary holds no stale stats.
            values.Clear();
            _spare.Push(values);
        }

        // Invariant culture and two decimals regardless: the reader parses these as
        // JS floats.
        private static string Number(float value) =>
            Rounded(value).ToString(CultureInfo.InvariantCulture);
    }
}
