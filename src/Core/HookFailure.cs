/*
 * Tags a failed patch with a fixed log prefix and recognises such lines by an ordinal,
 * case-sensitive prefix match.
 */
namespace InfoPack.Core;

/// <summary>
///     The log line a failed patch leaves behind - the one mark a glance, or a test, can
///     tell an OPEN hook from a CLOSED one by
/// </summary>
public static class HookFailure
{
    public const string Prefix = "could not hook";

    public static bool Is(string message) => message.StartsWith(Prefix, StringComparison.Ordinal);
}
