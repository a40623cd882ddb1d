/*
 * Holds which features are enabled, works out which runtime data must be collected for them, and
 * serialises the flags as one JSON object for the page.
 */
namespace InfoPack.Core
{
    public sealed record Features(bool BaseCounts, bool TradeStats, bool AlcoholQuality, bool ScrapOnly, bool CookingCodex, bool PlanningBadges)
    {
        public bool SpoilBadges { get; init; } = true;
        public bool KeepOnScreen { get; init; } = true;
        public TipLayout Tip { get; init; } = TipLayout.Default;

        public bool Wanted { get; init; } = true;
        public bool NeverTried { get; init; } = true;
        public bool StatRates { get; init; } = true;
        public bool FoodForecast { get; init; } = true;

        /// <summary>
        /// Stat rates and the food forecast both need drain data, and Wanted, NeverTried or any
        /// drain need live data; IsAnyOn is true if any flag, tip section or live need is on.
        /// </summary>
        public bool NeedsDrain => StatRates || FoodForecast;
        public bool NeedsLive => Wanted || NeverTried || NeedsDrain;
        public bool IsAnyOn => BaseCounts || TradeStats || AlcoholQuality || ScrapOnly || CookingCodex || PlanningBadges
                            || SpoilBadges || KeepOnScreen || Tip.ShowsAnySection || NeedsLive;

        /// <summary>
        /// Each flag is written under a fixed short key, and the tip is embedded as whatever JSON
        /// TipLayout returns, without quotes.
        /// </summary>
        public string ToJson() =>
            $"{{\"counts\":{Flag(BaseCounts)},\"stats\":{Flag(TradeStats)},\"brew\":{Flag(AlcoholQuality)},\"scrap\":{Flag(ScrapOnly)},\"codex\":{Flag(CookingCodex)},\"plan\":{Flag(PlanningBadges)},\"badges\":{Flag(SpoilBadges)},\"onScreen\":{Flag(KeepOnScreen)},\"wanted\":{Flag(Wanted)},\"untried\":{Flag(NeverTried)},\"rates\":{Flag(StatRates)},\"forecast\":{Flag(FoodForecast)},\"tip\":{Tip.ToJson()}}}";

        /// <summary>
        /// Writes lowercase literals because bool.ToString gives True or False, which is not valid
        /// JSON.
        /// </summary>
        private static string Flag(bool isOn) => isOn ? "true" : "false";
    }
}
