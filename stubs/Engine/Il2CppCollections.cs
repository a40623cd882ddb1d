/*
 * Stand-in for the IL2CPP wrappers of the game's generic collections (Il2CppSystem.Collections
 * .Generic): a dictionary and a list over managed collections, each an object with its own
 * pointer, whose _version rises on every change as the native collections' does.
 */
using Il2CppInterop.Runtime.InteropTypes;

namespace Il2CppSystem.Collections.Generic
{
    public sealed class Dictionary<TKey, TValue> : Il2CppObjectBase where TKey : notnull
    {
        private readonly System.Collections.Generic.Dictionary<TKey, TValue> _items = new();

        /// <summary>Rises on every change.</summary>
        public int _version;

        public int Count => _items.Count;

        public TValue this[TKey key]
        {
            get => _items[key];
            set
            {
                _items[key] = value;
                _version++;
            }
        }

        public ValueCollection Values => new ValueCollection(this);

        public void Add(TKey key, TValue value)
        {
            _items.Add(key, value);
            _version++;
        }

        public bool TryGetValue(TKey key, out TValue value) => _items.TryGetValue(key, out value!);

        public sealed class ValueCollection
        {
            private readonly Dictionary<TKey, TValue> _owner;

            internal ValueCollection(Dictionary<TKey, TValue> owner) => _owner = owner;

            public Enumerator GetEnumerator() => new Enumerator(_owner._items.Values.GetEnumerator());
        }

        /// <summary>Walks the values with MoveNext and Current, as the native enumerator is used.</summary>
        public sealed class Enumerator
        {
            private System.Collections.Generic.Dictionary<TKey, TValue>.ValueCollection.Enumerator _inner;

            internal Enumerator(System.Collections.Generic.Dictionary<TKey, TValue>.ValueCollection.Enumerator inner) =>
                _inner = inner;

            public TValue Current => _inner.Current;

            public bool MoveNext() => _inner.MoveNext();
        }
    }

    public sealed class List<T> : Il2CppObjectBase
    {
        private readonly System.Collections.Generic.List<T> _items = new();

        /// <summary>Rises on every change.</summary>
        public int _version;

        public List()
        {
        }

        public List(System.Collections.Generic.IEnumerable<T> items)
        {
            _items.AddRange(items);
        }

        public int Count => _items.Count;

        public T this[int index] => _items[index];

        public void Add(T item)
        {
            _items.Add(item);
            _version++;
        }
    }
}
