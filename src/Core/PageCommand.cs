/*
 * Turns the strings the web page sends into typed commands. Parse checks the fixed prefix, splits
 * the rest on pipes, and matches both the first part and the number of parts. Any malformed,
 * foreign or null message becomes Unknown instead of throwing.
 */
using System;
using System.Globalization;

namespace InfoPack.Core
{
    /// <summary>
    /// A message from the web page to the game.
    /// The body is pipe-separated after the prefix.
    /// </summary>
    public abstract record PageCommand
    {
        public const string Prefix = "slmod|infopack|";

        public sealed record Ready : PageCommand;

        public sealed record NoScript : PageCommand;

        public sealed record Instance(long ItemId) : PageCommand;

        /// <summary>A config id the page asks about.</summary>
        public sealed record Where(int ConfigId) : PageCommand;

        /// <summary>Any message that could not be read as one of the commands above.</summary>
        public sealed record Unknown(string Text) : PageCommand;

        public static bool IsOurs(string message) =>
            message != null && message.StartsWith(Prefix, StringComparison.Ordinal);

        public static PageCommand Parse(string message)
        {
            if (!IsOurs(message)) return new Unknown(message);

            // The part count must match exactly, so a trailing pipe after ready gives two parts
            // and falls through to Unknown.
            var parts = message.Substring(Prefix.Length).Split('|');
            return (parts[0], parts.Length) switch
            {
                ("ready", 1) => new Ready(),
                ("noscript", 1) => new NoScript(),
                ("inst", 2) when IsWholeNumber(parts[1], out var id) => new Instance(id),
                ("where", 2) when IsConfigId(parts[1], out var cfg) => new Where(cfg),
                _ => new Unknown(message),
            };
        }

        /// <summary>
        /// NumberStyles.None allows digits only, so "+3", " 3" and "0" are all rejected and such a
        /// where message becomes Unknown.
        /// </summary>
        private static bool IsConfigId(string text, out int value) =>
            int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out value) && value > 0;

        /// <summary>
        /// Unlike IsConfigId, this accepts a leading sign, so "inst|-5" parses to Instance(-5).
        /// </summary>
        private static bool IsWholeNumber(string text, out long value) =>
            long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out value);
    }
}
