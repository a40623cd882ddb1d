/*
 * Tallies item counts across home storages and reports whether the tally moved since the last
 * call. Count swaps two dictionaries, rebuilds the current one from each distinct storage id
 * through IHomeItems, then compares it with the previous one. Version rises only on a real change.
 * The dictionary Counts returns becomes the comparison buffer on the next Count and is cleared on
 * the one after, so a kept reference goes stale.
 */
namespace InfoPack.Core;

/// <summary>A stack as the store reports it, read once at the edge</summary>
public readonly record struct HeldStack(long OwnerId, int ConfigId, int Count);

/// <summary>
///     Counts the items sitting in home storage, by ConfigId.
/// </summary>
public sealed class HomeTally
{
    private readonly HashSet<long> _seen = [];
    private readonly List<HeldStack> _stacks = [];
    private Dictionary<int, int> _before = [];
    private Dictionary<int, int> _counts = [];

    /// <summary>
    ///     The live tally, keyed by ConfigId - read it after <see cref="Count" /> says changed
    /// </summary>
    public Dictionary<int, int> Counts => _counts;
    /// <summary>
    /// Starts at zero and rises by one on each Count that changes the tally.
    /// </summary>
    public long Version { get; private set; }

    /// <summary>
    ///     Rebuilds the tally from what the home holds; True when it changed.
    ///     <para>Buffers swap rather than reallocate, and the walk reuses one list of stacks.</para>
    /// </summary>
    public bool Count(IHomeItems home)
    {
        // Swap, then rewrite the current one - the old tally becomes the comparison
        // target, so a home that has not changed costs no allocation
        (_counts, _before) = (_before, _counts);
        _counts.Clear();
        _seen.Clear();

        // The home's storage ids; an id listed twice is walked once
        IReadOnlyList<long> ids = home.HomeStorageIds();
        for (int i = 0; i < ids.Count; i++)
        {
            long id = ids[i];
            if (!_seen.Add(id)) continue;
            _stacks.Clear();
            // StacksIn fills the shared list, which is cleared first so stacks from the previous
            // storage do not carry over.
            home.StacksIn(id, _stacks);
            for (int j = 0; j < _stacks.Count; j++)
            {
                // Only a stack filed in THIS storage - a ConfigId can match another
                // storage's items, and those are drawn by that one
                HeldStack stack = _stacks[j];
                if (stack.OwnerId != id || stack.ConfigId <= 0 || stack.Count <= 0) continue;
                // A missing key reads as zero, so two stacks of ConfigId 7 holding 3 and 4 in the
                // same storage end as 7.
                _counts.TryGetValue(stack.ConfigId, out int have);
                _counts[stack.ConfigId] = have + stack.Count;
            }
        }

        // Cleared again so the list holds no stacks between calls.
        _stacks.Clear();
        if (Same(_counts, _before)) return false;
        Version++;
        return true;
    }

    private static bool Same(Dictionary<int, int> now, Dictionary<int, int> before)
    {
        // Equal sizes plus every key matching means equal contents whatever the insertion order;
        // an empty home after an empty home reports no change.
        if (now.Count != before.Count) return false;
        foreach ((int key, int count) in now)
            if (!before.TryGetValue(key, out int other) || other != count) return false;
        return true;
    }
}
