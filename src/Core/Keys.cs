/*
 * Turns held hint keys into the JSON the page reads, and keeps repeat pushes from reaching it. A
 * caller builds a HeldKeys each frame, asks KeySync.ShouldSend, and sends ToJson only on yes.
 * PageReloaded clears the memory, so the next ShouldSend returns true.
 */
namespace InfoPack.Core;

/// <summary>
///     The two keys as the page needs them, already joined: DETAIL and WHERE both
///     mean "name the place", so nothing in the page has to know that
/// </summary>
public readonly record struct HeldKeys(bool Detail, bool Where)
{
    public string ToJson()
    {
        string detail = Flag(Detail || Where);
        string where = Flag(Where);
        return $$"""{"detail":{{detail}},"where":{{where}}}""";
    }

    private static string Flag(bool isHeld)
    {
        return isHeld ? "true" : "false";
    }
}

/// <summary>
///     Remembers what the page was last sent, so a key held still costs one push
///     and not one per frame.
///     <para>
///         Read from <c>Update</c>, which runs every frame - this is the cheap
///         exit, and the reason it has to be one.
///     </para>
/// </summary>
public sealed class KeySync
{
    private HeldKeys? _sent;

    /// <summary>Yes when the keys changed; the caller pushes only then.</summary>
    public bool ShouldSend(HeldKeys keys)
    {
        // Record equality compares both flags; a null _sent, before the first send or after a
        // reload, falls through and stores the keys.
        if (_sent is { } sent && sent == keys) return false;
        _sent = keys;
        return true;
    }

    /// <summary>
    ///     A page reload loses the script's state, so the next push goes out
    ///     even though nothing changed
    /// </summary>
    public void PageReloaded()
    {
        _sent = null;
    }
}
