/*
 * Keeps one TextSnapshot and returns it while the key matches and the tables carry the same Items
 * list instance. When either changes, it returns a new, empty snapshot that still has to be
 * filled.
 */
using System.Collections.Generic;

namespace InfoPack.Core;

public sealed class TextCopies
    {
        private TextSnapshot _copy;
        private FactsKey _key;
        private IReadOnlyList<ItemRow> _items;

        public TextSnapshot For(FactsKey key, GameTables tables)
        {
            bool reloaded = _copy == null || _key != key || !ReferenceEquals(_items, tables.Items);
            if (reloaded)
            {
                _copy = new TextSnapshot();
                _key = key;
                _items = tables.Items;
            }

            return _copy;
        }
    }
