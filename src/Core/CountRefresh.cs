/*
 * Throttles how often a window re-reads the game's lists and drops repeated lines before they
 * reach the page. A stamp marks which item the last line belongs to.
 */
namespace InfoPack.Core;

/// <summary>
///     Decides when a window re-reads the game's lists and when the page needs a line written.
/// </summary>
/// <remarks>
///     A line is written only when it differs from the last one, so a held tooltip does not send the same text
///     every frame.
/// </remarks>
public sealed class CountRefresh
{
    private readonly float _intervalSeconds;
    /// <summary>
    /// Starts at zero, so the first IsDue is true for any non-negative time.
    /// </summary>
    private float _nextCountAt;
    private string _sent;
    private long? _sentStamp;

    public CountRefresh(float intervalSeconds)
    {
        _intervalSeconds = intervalSeconds;
    }

    public bool IsDue(float now)
    {
        return now >= _nextCountAt;
    }

    public void Counted(float now)
    {
        _nextCountAt = now + _intervalSeconds;
    }

    /// <summary>True when the stamp belongs to the last line written.</summary>
    public bool Holds(long stamp)
    {
        // After Forget or PageReloaded the stamp is null, so no stamp matches.
        return _sentStamp == stamp;
    }

    /// <summary>False when the message is the one already sent, so the page is left as it is.</summary>
    public bool ShouldSend(string message)
    {
        if (message == _sent)
        {
            return false;
        }

        _sent = message;

        return true;
    }

    public bool ShouldSend(string message, long stamp)
    {
        // The stamp is recorded even when the message repeats and nothing is sent.
        _sentStamp = stamp;

        return ShouldSend(message);
    }

    public void Forget()
    {
        _sentStamp = null;
    }

    /// <summary>
    /// Clears all state, so the next line is sent and the next count is due at once.
    /// </summary>
    public void PageReloaded()
    {
        _sent = null;
        _sentStamp = null;
        _nextCountAt = 0f;
    }
}
