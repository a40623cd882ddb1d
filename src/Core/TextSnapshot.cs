/*
 * Copies game texts into local dictionaries: names and descriptions of items, names of loot
 * furniture and places, and the texts behind trap bait keys. Later lookups then need no call into
 * the game source. Fill copies lazily and yields once for each new entry, so the caller can stop
 * and resume between entries. IsFilled turns true only after the enumeration runs to its end.
 */
using System.Collections.Generic;

namespace InfoPack.Core;

public sealed class TextSnapshot : IGameText
    {
        private readonly Dictionary<int, string> _descriptions = new Dictionary<int, string>();
        private readonly Dictionary<int, string> _itemNames = new Dictionary<int, string>();
        private readonly Dictionary<int, string> _furnitureNames = new Dictionary<int, string>();
        private readonly Dictionary<int, string> _placeNames = new Dictionary<int, string>();
        private readonly Dictionary<string, string> _localTexts = new Dictionary<string, string>();
        private bool _isChinese;

        /// <summary>
        /// Nothing runs until the result is enumerated. Ids that were already copied are skipped,
        /// so a second enumeration after a partial run carries on where the last one stopped. Items
        /// with an id of zero or below and places with a non-positive PlaceId are skipped, while
        /// furniture ids are not filtered.
        /// </summary>
        public IEnumerable<bool> Fill(GameTables tables, IGameText source)
        {
            foreach (ItemRow row in tables.Items)
            {
                if (row.Id <= 0 || _descriptions.ContainsKey(row.Id)) continue;
                _itemNames[row.Id] = source.ItemName(row.Id);
                _descriptions[row.Id] = source.Description(row.Id);
                yield return true;
            }

            foreach (LootFurniture piece in tables.LootFurniture)
            {
                if (_furnitureNames.ContainsKey(piece.Id)) continue;
                _furnitureNames[piece.Id] = source.FurnitureName(piece.Id);
                yield return true;
            }

            foreach (Placement placement in tables.Placements)
            {
                if (placement.PlaceId <= 0 || _placeNames.ContainsKey(placement.PlaceId)) continue;
                _placeNames[placement.PlaceId] = source.PlaceName(placement.PlaceId);
                yield return true;
            }

            foreach (string key in tables.TrapBait.Values)
            {
                if (_localTexts.ContainsKey(key)) continue;
                _localTexts[key] = source.LocalText(key);
                yield return true;
            }

            // Read last, after all texts, and set together with IsFilled.
            _isChinese = source.IsChinese();
            IsFilled = true;
        }

        public bool IsFilled { get; private set; }

        /// <summary>
        /// Returns null for an id that was never copied, including any lookup made before Fill has
        /// reached that id.
        /// </summary>
        public string Description(int itemId)
        {
            return _descriptions.TryGetValue(itemId, out string found) ? found : null;
        }

        public string ItemName(int itemId)
        {
            return _itemNames.TryGetValue(itemId, out string found) ? found : null;
        }

        public string FurnitureName(int furnitureId)
        {
            return _furnitureNames.TryGetValue(furnitureId, out string found) ? found : null;
        }

        public string PlaceName(int placeId)
        {
            return _placeNames.TryGetValue(placeId, out string found) ? found : null;
        }

        public string LocalText(string key)
        {
            return _localTexts.TryGetValue(key, out string found) ? found : null;
        }

        public bool IsChinese()
        {
            return _isChinese;
        }
    }
