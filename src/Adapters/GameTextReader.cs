/*
 * Looks up wording in the game's loaded text tables for a language key, item names and
 * descriptions, furniture names and map area names, and removes the game's formatting markup from
 * every result. Each lookup fetches the config manager, finds the catalogue entry by id, and tries
 * the entry's text key through Translate. If that fails, it falls back to the entry's own local
 * string. Clean runs last on both routes, so callers only ever get non-blank plain text or null. A
 * null result tells the caller to use its own wording instead.
 */
using System;
using System.Text.RegularExpressions;
using GameCore.HotUpdate;
using InfoPack.Core;

namespace InfoPack.Adapters
{
    /// <summary>
    /// Reads the game's own wording for things: item names, descriptions and
    /// the name of a kept place, so the page can use the player's language as
    /// the game writes it rather than translating anything itself.
    /// </summary>
    internal sealed partial class GameTextReader : IGameText
    {
        // The game decorates item names and descriptions with formatting
        // instructions (colour and bold markers). Those are game markup, not
        // words, and would show through as raw angle brackets on the page.
        private static readonly Regex RichTextTag = new Regex("<[^>]*>", RegexOptions.Compiled);

        private ConfigManager? _config;

        /// <summary>
        /// The loaded config manager, or null while none is loaded; looked up on each call, so a save
        /// loaded since gives its own tables.
        /// </summary>
        private ConfigManager? Config() => _config = GameSingleton.Existing<ConfigManager>();

        /// <summary>
        /// The game's own name for the language the player chose.
        /// </summary>
        public string? LanguageKey()
        {
            // The null-conditional chain gives null, not an exception, when the game has no
            // settings manager yet.
            return GameSingleton.Existing<SettingManager>()?.GetLanguageKey();
        }

        /// <summary>Whether the player chose Chinese, for the game's tool names.</summary>
        public bool IsChinese()
        {
            try
            {
                // A missing settings manager, or a throw from the game while asking, counts as not
                // Chinese, so callers fall back to their other wording.
                return GameSingleton.Existing<SettingManager>()?.IsChinese() ?? false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>One game word, in the player's language, straight from the game's own texts.</summary>
        public string? LocalText(string key)
        {
            ConfigManager? config = Config();
            if (config == null)
                return null;
            // Null comes back when the config is not loaded, when the key has no wording, or when
            // the wording is nothing but markup.
            return Clean(Translate(config, key));
        }

        /// <summary>The game's own description of an item in the player's language, or null.</summary>
        public string? Description(int itemId)
        {
            ConfigManager? config = Config();
            if (config == null)
                return null;
            // The same dictionary lookup guards ItemName, FurnitureName and PlaceName: an unloaded
            // dictionary, an unknown id or a null entry all give null.
            Il2CppSystem.Collections.Generic.Dictionary<int, Config_Item>? items = config._Config_Item_Dict;
            if (items == null || !items.TryGetValue(itemId, out Config_Item item) || item == null)
                return null;

            // The translated key is preferred. The entry's stored local string is used only when
            // the key has no translation or cleans down to nothing.
            return Clean(Translate(config, item.ItemDes1)) ?? Clean(item.ItemDes1_Local);
        }

        /// <summary>The game's own name for an item in the player's language, or null.</summary>
        public string? ItemName(int itemId)
        {
            ConfigManager? config = Config();
            if (config == null)
                return null;
            Il2CppSystem.Collections.Generic.Dictionary<int, Config_Item>? items = config._Config_Item_Dict;
            if (items == null || !items.TryGetValue(itemId, out Config_Item item) || item == null)
                return null;

            return Clean(Translate(config, item.ItemName)) ?? Clean(item.ItemName_Local);
        }

        /// <summary>The game's own name for a placed piece of furniture, or null.</summary>
        public string? FurnitureName(int furnitureId)
        {
            ConfigManager? config = Config();
            if (config == null)
                return null;
            Il2CppSystem.Collections.Generic.Dictionary<int, Config_Furniture>? furniture = config._Config_Furniture_Dict;
            if (furniture == null || !furniture.TryGetValue(furnitureId, out Config_Furniture? entry) || entry == null)
                return null;
            return Clean(Translate(config, entry.Name)) ?? Clean(entry.Name_Local);
        }

        /// <summary>The game's own name for a map area, or null.</summary>
        public string? PlaceName(int placeId)
        {
            ConfigManager? config = Config();
            if (config == null)
                return null;
            Il2CppSystem.Collections.Generic.Dictionary<int, Config_MapPoint>? places = config._Config_MapPoint_Dict;
            if (places == null || !places.TryGetValue(placeId, out Config_MapPoint place) || place == null)
                return null;

            return Clean(Translate(config, place.Name)) ?? Clean(place.Name_Local);
        }

        /// <summary>
        /// One translated string in the language the game has loaded, or null when
        /// the game has no wording for the key.
        /// </summary>
        private static string? Translate(ConfigManager config, string key)
        {
            // An empty key is answered without asking the game.
            if (string.IsNullOrEmpty(key))
                return null;

            string text = config.GetLocalTxt(key);
            if (string.IsNullOrEmpty(text) || text == key)
                return null;          // an unknown key comes back as itself
            return text;
        }

        private static string? Clean(string? text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            // Tags are removed before trimming, so "<color=red>Bread</color> " becomes "Bread".
            string cleaned = RichTextTag.Replace(text, string.Empty).Trim();
            // A string made only of tags, such as "<b></b>", ends up empty and gives null, so the
            // caller's ?? fallback is tried.
            return cleaned.Length > 0 ? cleaned : null;
        }
    }
}
