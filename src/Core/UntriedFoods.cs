/*
 * Tracks the foods the player has not yet tried as a sorted list of ids without duplicates.
 * Version rises on every change, so readers can tell when Items has changed.
 */
using System;
using System.Collections.Generic;

namespace InfoPack.Core;

public sealed class UntriedFoods
    {
        private readonly List<int> _untried = new List<int>();
        private IReadOnlyList<int> _foods;
        private int? _unlockedCount;

        public long Version { get; private set; }
        public IReadOnlyList<int> Items => _untried;

        /// <summary>Adopts a new food list outright, drops anything just unlocked, and stops again if the unlock count has not moved.</summary>
        public void Check(IReadOnlyList<int> foods, int unlockedCount, Func<int, bool> isUnlocked)
        {
            if (!ReferenceEquals(foods, _foods)) StartOver(foods);
            if (_unlockedCount == unlockedCount) return;

            // Walks backwards so that RemoveAt does not shift entries still to be visited. Each
            // removal raises Version.
            for (int i = _untried.Count - 1; i >= 0; i--)
            {
                if (!isUnlocked(_untried[i])) continue;
                _untried.RemoveAt(i);
                Version++;
            }
            _unlockedCount = unlockedCount;
        }

        public void Reset()
        {
            _foods = null;
            // Clearing both markers makes the next Check rebuild the list from whatever foods it
            // is given.
            _unlockedCount = null;
            _untried.Clear();
            Version++;
        }

        private void StartOver(IReadOnlyList<int> foods)
        {
            // Adding through a SortedSet sorts the ids and drops repeats. The unlock count is
            // cleared so that the removal pass in Check always runs afterwards.
            SortedSet<int> ids = new SortedSet<int>();
            for (int i = 0; i < foods.Count; i++) ids.Add(foods[i]);

            _foods = foods;
            _unlockedCount = null;
            _untried.Clear();
            _untried.AddRange(ids);
            Version++;
        }
    }
