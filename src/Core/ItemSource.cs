/*
 * Models an item's origin as one of four nested record cases.
 */
namespace InfoPack.Core;

public abstract record ItemSource
{
    /// <summary>
    /// Private, so only the nested cases can derive.
    /// </summary>
    private ItemSource()
    {
    }

    public sealed record Shred(int From, int Count) : ItemSource;

    public sealed record Bench(IReadOnlyList<Ingredient> Needs) : ItemSource;

    public sealed record Cook(IReadOnlyList<Ingredient> Needs, int Seconds) : ItemSource;

    public sealed record Plant(int Seed) : ItemSource;
}
