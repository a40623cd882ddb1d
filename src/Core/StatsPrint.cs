/*
 * Keeps the last shown stat rates and days value so output is rebuilt only when what a reader sees
 * would differ. Update asks a StatDrain for each stat's rate and rounds it to two decimals, as the
 * JSON does, then compares the result with the cache and stores it. Json writes only the falling
 * stats and passes that object, together with the raw days, to FoodForecast.StatsJson. Forget
 * makes the next Update report a change.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace InfoPack.Core
{
    // Cached stats output; Update reports whether the shown values changed.
    public sealed class StatsPrint
    {
        // Stats, distinct and sorted.
        private readonly int[] _stats;

        /// <summary>
        /// These three arrays run parallel to _stats, one slot per stat.
        /// </summary>
        private readonly bool[] _isDropping;
        private readonly double[] _perHour;
        private readonly double[] _hoursLeft;

        // The days value and its one-decimal display; a change in the display
        // counts as a change.
        private float? _days;
        private double? _shownDays;

        /// <summary>
        /// False until the first Update, so that call always reports a change.
        /// </summary>
        private bool _isKnown;

        public StatsPrint(IEnumerable<int> stats)
        {
            _stats = stats.Distinct().OrderBy(stat => stat).ToArray();
            _isDropping = new bool[_stats.Length];
            _perHour = new double[_stats.Length];
            _hoursLeft = new double[_stats.Length];
        }

        public bool Update(StatDrain drain, bool withRates, float? days)
        {
            bool isChanged = !_isKnown;
            for (int index = 0; index < _stats.Length; index++)
            {
                float rate = 0;
                float left = 0;
                // With withRates false every stat counts as not falling, so switching rates off
                // reports one change if any were shown.
                bool isDropping = withRates && drain.Rate(
                    _stats[index],
                    out rate,
                    out left);
                // Values are compared after rounding, so a rate moving from 1.231 to 1.234 shows
                // 1.23 both times and reports no change.
                double show = isDropping ? StatDrain.Rounded(rate) : 0;
                double hoursShow = isDropping ? StatDrain.Rounded(left) : 0;
                if (isDropping != _isDropping[index]
                    || show != _perHour[index]
                    || hoursShow != _hoursLeft[index])
                {
                    isChanged = true;
                }
                _isDropping[index] = isDropping;
                _perHour[index] = show;
                _hoursLeft[index] = hoursShow;
            }

            // Days of 2.04 and 2.01 both show as 2.0 and report no change.
            double? shownDays = days is null ? null : Math.Round((double)days, 1);
            if (shownDays != _shownDays)
            {
                isChanged = true;
            }
            // The raw days value is stored even when its display is unchanged, so Json passes the
            // newest value.
            _days = days;
            _shownDays = shownDays;
            _isKnown = true;
            return isChanged;
        }

        public string Json()
        {
            StringBuilder show = new("{");
            for (int index = 0; index < _stats.Length; index++)
            {
                if (!_isDropping[index])
                {
                    continue;
                }
                // A length above 1 means an entry already follows the opening brace, so a comma is
                // needed.
                if (show.Length > 1)
                {
                    show.Append(',');
                }
                // Invariant culture emits "." regardless.
                show.Append('"').Append(_stats[index].ToString(CultureInfo.InvariantCulture))
                    .Append("\":[").Append(_perHour[index].ToString(CultureInfo.InvariantCulture))
                    .Append(',').Append(_hoursLeft[index].ToString(CultureInfo.InvariantCulture)).Append(']');
            }
            return FoodForecast.StatsJson(show.Append('}').ToString(), _days);
        }

        // Marks the cache unknown so the next Update reports a change.
        public void Forget() => _isKnown = false;
    }
}
