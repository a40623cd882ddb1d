/*
 * Learns the memory layout of native list and dictionary classes by asking the IL2CPP runtime for
 * field offsets by name. Learn returns null whenever a needed field is missing. IsEntryArray
 * checks that a dictionary's entry array has the element size and field positions this code
 * expects. TryItems and TryEntries then read a list's items and a dictionary's used entries
 * straight from native memory, and say false on anything unexpected.
 */
using System;
using System.Collections.Generic;
using Il2CppInterop.Runtime;
using UnityEngine;

namespace InfoPack.Adapters
{
    // A native list read as raw memory: its item array and size fields are found by name at run
    // time, nothing in the game is assumed beyond the field names.
    internal sealed class RawList
    {
        private readonly nint _class;
        private readonly int _itemsOffset;
        private readonly int _sizeOffset;
        private nint _itemsClass;

        private RawList(nint listClass, int itemsOffset, int sizeOffset)
        {
            _class = listClass;
            _itemsOffset = itemsOffset;
            _sizeOffset = sizeOffset;
        }

        // Null when the class cannot be learned: the fields are not where this shape expects them.
        public static RawList Learn(nint listClass)
        {
            // A zero class pointer cannot be asked about fields.
            if (listClass == nint.Zero) return null;
            var itemsOffset = RawDictionary.FieldOffset(listClass, "_items");
            var sizeOffset = RawDictionary.FieldOffset(listClass, "_size");
            // FieldOffset gives -1 for an unknown field; zero is rejected as well, so only
            // positive offsets are kept.
            if (itemsOffset <= 0 || sizeOffset <= 0) return null;
            return new RawList(listClass, itemsOffset, sizeOffset);
        }

        // The list's item array and size; false when the list is not of the learned class, or its
        // array is not one of references long enough for the size.
        public unsafe bool TryItems(nint list, out nint items, out int size)
        {
            items = nint.Zero;
            size = 0;
            if (list == nint.Zero || IL2CPP.il2cpp_object_get_class(list) != _class) return false;
            items = *(nint*)(list + _itemsOffset);
            size = *(int*)(list + _sizeOffset);
            if (size == 0) return true;
            if (items == nint.Zero || size < 0) return false;
            var arrayClass = IL2CPP.il2cpp_object_get_class(items);
            if (arrayClass != _itemsClass)
            {
                // Each element of an array of references is one pointer wide.
                if (IL2CPP.il2cpp_array_element_size(arrayClass) != nint.Size) return false;
                _itemsClass = arrayClass;
            }
            return size <= RawDictionary.ArrayLength(items);
        }

        public static unsafe nint ItemAt(nint items, int index) =>
            *(nint*)(items + RawDictionary.ArrayDataAt + index * nint.Size);
    }

    // A native dictionary read as raw memory: its entry array and count fields are found by name
    // at run time.
    internal sealed class RawDictionary
    {
        // One entry: two ints, then a key and a value word. Every key type used here fits.
        private const int EntrySize = 24;
        /// <summary>
        /// KeyAt and ValueAt count from the hashCode field, not from the start of the entry.
        /// </summary>
        private const int KeyAt = 8;
        private const int ValueAt = 16;
        private readonly nint _class;
        private readonly int _entriesOffset;
        private readonly int _countOffset;
        private nint _entriesClass;

        private RawDictionary(nint dictionaryClass, int entriesOffset, int countOffset)
        {
            _class = dictionaryClass;
            _entriesOffset = entriesOffset;
            _countOffset = countOffset;
        }

        public static RawDictionary Learn(nint dictionaryClass)
        {
            if (dictionaryClass == nint.Zero) return null;
            var entriesOffset = FieldOffset(dictionaryClass, "_entries");
            var countOffset = FieldOffset(dictionaryClass, "_count");
            if (entriesOffset <= 0 || countOffset <= 0) return null;
            return new RawDictionary(dictionaryClass, entriesOffset, countOffset);
        }

        // A native array: its length sits after the class, monitor and bounds words, its elements
        // after the length.
        public static readonly int ArrayDataAt = 4 * nint.Size;

        public static unsafe long ArrayLength(nint array) => *(long*)(array + 3 * nint.Size);

        // Fills into with the key and value word of each used entry; false when the dictionary is not
        // of the learned class or its entries are not laid out as expected.
        public unsafe bool TryEntries(nint dictionary, List<KeyValuePair<long, nint>> into)
        {
            into.Clear();
            if (dictionary == nint.Zero || IL2CPP.il2cpp_object_get_class(dictionary) != _class) return false;
            var entries = *(nint*)(dictionary + _entriesOffset);
            var count = *(int*)(dictionary + _countOffset);
            if (count == 0) return true;
            if (entries == nint.Zero || count < 0) return false;
            var arrayClass = IL2CPP.il2cpp_object_get_class(entries);
            if (arrayClass != _entriesClass)
            {
                if (!IsEntryArray(arrayClass)) return false;
                _entriesClass = arrayClass;
            }
            if (count > ArrayLength(entries)) return false;
            for (var i = 0; i < count; i++)
            {
                var entry = entries + ArrayDataAt + i * EntrySize;
                // A free entry has a negative hash code.
                if (*(int*)entry < 0) continue;
                into.Add(new KeyValuePair<long, nint>(*(long*)(entry + KeyAt), *(nint*)(entry + ValueAt)));
            }
            return true;
        }

        private static bool IsEntryArray(nint arrayClass)
        {
            // The element must be exactly EntrySize bytes, or the entries are not laid out as
            // expected.
            if (IL2CPP.il2cpp_array_element_size(arrayClass) != EntrySize) return false;
            var entryClass = IL2CPP.il2cpp_class_get_element_class(arrayClass);
            if (entryClass == nint.Zero) return false;
            var hashCode = FieldOffset(entryClass, "hashCode");
            // hashCode must sit at 0 or two pointer widths in, which is 16 bytes in a 64-bit
            // process.
            if (hashCode != 0 && hashCode != 2 * nint.Size) return false;
            // Example: hashCode at 16 needs key at 24 and value at 32.
            return FieldOffset(entryClass, "key") == hashCode + KeyAt
                && FieldOffset(entryClass, "value") == hashCode + ValueAt;
        }

        // -1 when the runtime does not know the field.
        public static int FieldOffset(nint klass, string name)
        {
            var field = IL2CPP.GetIl2CppField(klass, name);
            // The runtime's offset is narrowed to int.
            return field == nint.Zero ? -1 : (int)IL2CPP.il2cpp_field_get_offset(field);
        }
    }
}
