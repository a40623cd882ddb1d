/*
 * Describes how item tooltips are laid out: the order of sections, whether each section shows
 * always, only with the detail key, or never, and which keys open more detail and storage
 * locations. TipOrder and TipSections turn user text into sections and fill any gaps from the
 * enum's declared order. SectionModes does the same for modes. TipLayout gathers the result and
 * writes it out as JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace InfoPack.Core;

    public sealed class TipLayout
    {
        public const string DefaultDetailKey = "Shift";
        public const string DefaultWhereKey = "Ctrl";
        /// <summary>
        /// Holds one entry per TipSection in enum value order and is read by casting the section to
        /// int, so the enum's values must run 0, 1, 2 and so on.
        /// </summary>
        private readonly SectionMode[] _modes;

        private TipLayout(IReadOnlyList<TipSection> order, SectionMode[] modes, string detailKey, string whereKey)
        {
            Order = order;
            _modes = modes;
            DetailKey = detailKey;
            WhereKey = whereKey;
        }

        public IReadOnlyList<TipSection> Order { get; }

        public string DetailKey { get; }

        public string WhereKey { get; }

        /// <summary>
        /// The order is completed so that every section appears exactly once. modeOf is called once
        /// per section, in enum order.
        /// </summary>
        public static TipLayout From(IEnumerable<TipSection> order, Func<TipSection, SectionMode> modeOf, string detailKey, string whereKey)
        {
            return new TipLayout(TipOrder.Complete(order), TipSections.DefaultOrder.Select(modeOf).ToArray(), detailKey, whereKey);
        }

        public SectionMode Mode(TipSection section)
        {
            return _modes[(int)section];
        }

        public bool ShowsAnySection
        {
            // False only when every section is set to Off.
            get { return _modes.Any(mode => mode != SectionMode.Off); }
        }

        public string ToJson()
        {
            // Builds the JSON by hand and passes every string through JsText.Literal. modes is an
            // object with one lowercase key per section, such as "usedin":"detail", listed in enum
            // order whatever Order says.
            return "{\"order\":[" + string.Join(",", Order.Select(section => JsText.Literal(TipSections.Key(section)))) +
                   "],\"modes\":{" + string.Join(",", TipSections.DefaultOrder.Select(section =>
                       JsText.Literal(TipSections.Key(section)) + ":" + JsText.Literal(SectionModes.Word(Mode(section))))) +
                   "},\"detailKey\":" + JsText.Literal(DetailKey) + ",\"whereKey\":" + JsText.Literal(WhereKey) + "}";
        }

        /// <summary>
        /// Uses each section's built-in mode, Shift for detail and Ctrl for locations.
        /// </summary>
        public static TipLayout Default { get; } = From(TipSections.DefaultOrder, TipSections.DefaultMode, DefaultDetailKey, DefaultWhereKey);
    }

    public static class TipOrder
    {
        /// <summary>
        /// The names here are matched against the lowercase keys without regard to case, so Fresh
        /// finds fresh and UsedIn finds usedin.
        /// </summary>
        public const string DefaultText = "Effects, Fresh, Notes, Home, UsedIn, Grow, Value, MadeFrom, Breaks, Fuel, FoundIn, About";

        public static IReadOnlyList<TipSection> Parse(string text)
        {
            List<TipSection> sections = new List<TipSection>();
            // Null text counts as empty. Parts that name no section are dropped silently, and
            // Complete then supplies every missing section.
            foreach (string part in (text ?? "").Split(','))
            {
                if (TipSections.TryParse(part, out TipSection section)) sections.Add(section);
            }
            return Complete(sections);
        }

        public static IReadOnlyList<TipSection> Complete(IEnumerable<TipSection> sections)
        {
            List<TipSection> order = new List<TipSection>();
            HashSet<TipSection> seen = new HashSet<TipSection>();
            // The given sections come first and the enum order follows. The set keeps only the
            // first sight of each section, so "Home, Effects, Home" becomes Home, Effects, Fresh,
            // Notes, UsedIn and so on in enum order.
            foreach (TipSection section in sections.Concat(TipSections.DefaultOrder))
            {
                if (seen.Add(section)) order.Add(section);
            }
            return order;
        }
    }

    public static class TipSections
    {
        /// <summary>
        /// Enum.GetValues returns the values sorted by number, and that sorted list serves as the
        /// default tooltip order.
        /// </summary>
        public static IReadOnlyList<TipSection> DefaultOrder { get; } = (TipSection[])Enum.GetValues(typeof(TipSection));

        public static string Key(TipSection section)
        {
            switch (section)
            {
                case TipSection.Effects: return "effects";
                case TipSection.Fresh: return "fresh";
                case TipSection.Notes: return "notes";
                case TipSection.Home: return "home";
                case TipSection.UsedIn: return "usedin";
                case TipSection.Grow: return "grow";
                case TipSection.Value: return "value";
                case TipSection.MadeFrom: return "madefrom";
                case TipSection.Breaks: return "breaks";
                case TipSection.Fuel: return "fuel";
                case TipSection.FoundIn: return "foundin";
                case TipSection.About: return "about";
                default: throw new ArgumentOutOfRangeException(nameof(section), section, null);
            }
        }

        public static SectionMode DefaultMode(TipSection section)
        {
            switch (section)
            {
                case TipSection.Effects:
                case TipSection.Fresh:
                case TipSection.Home:
                    return SectionMode.Always;
                case TipSection.Notes:
                case TipSection.UsedIn:
                case TipSection.Grow:
                case TipSection.Value:
                case TipSection.MadeFrom:
                case TipSection.Breaks:
                case TipSection.Fuel:
                case TipSection.FoundIn:
                case TipSection.About:
                    return SectionMode.Detail;
                default:
                    throw new ArgumentOutOfRangeException(nameof(section), section, null);
            }
        }

        /// <summary>
        /// Spaces around the key are ignored. On failure the out value is Effects, which is only a
        /// placeholder and must not be used.
        /// </summary>
        public static bool TryParse(string key, out TipSection section)
        {
            string name = key?.Trim() ?? "";
            foreach (TipSection candidate in DefaultOrder)
            {
                if (string.Equals(Key(candidate), name, StringComparison.OrdinalIgnoreCase))
                {
                    section = candidate;
                    return true;
                }
            }
            section = TipSection.Effects;
            return false;
        }
    }

    public static class SectionModes
    {
        public static readonly string[] Choices = { "Always", "Detail", "Off" };

        /// <summary>
        /// Matches the enum member name, ignoring case and the spaces around it. Empty, null or
        /// unknown text falls back to that section's default mode instead of failing.
        /// </summary>
        public static SectionMode Parse(string value, TipSection section)
        {
            string name = value?.Trim() ?? "";
            foreach (SectionMode mode in Enum.GetValues(typeof(SectionMode)))
            {
                if (string.Equals(mode.ToString(), name, StringComparison.OrdinalIgnoreCase)) return mode;
            }
            return TipSections.DefaultMode(section);
        }

        public static string Word(SectionMode mode)
        {
            switch (mode)
            {
                case SectionMode.Always: return "always";
                case SectionMode.Detail: return "detail";
                case SectionMode.Off: return "off";
                default: throw new ArgumentOutOfRangeException(nameof(mode), mode, null);
            }
        }
    }
