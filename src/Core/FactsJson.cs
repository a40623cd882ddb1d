/*
 * Builds the page's facts JSON in frame-sized steps: the text snapshot is filled first on the
 * calling thread, then the JSON and its id and satiety lists are built through a supplied runner,
 * and the caller polls until it finishes.
 */
namespace InfoPack.Core;

public sealed record LiveLists(
    IReadOnlyList<int> ItemIds,
    IReadOnlyList<int> FoodCodex,
    IReadOnlyDictionary<int, float> Satiety)
{
    /// <summary>The ids and satiety the facts JSON closes over, read off the rows once.</summary>
    public static LiveLists From(IReadOnlyList<ItemRow> items)
    {
        // Distinct leaves one entry per id even when several rows share it.
        return new LiveLists(
            items.Select(item => item.Id).Distinct().ToList(),
            items.Where(item => item.InFoodCodex).Select(item => item.Id).Distinct().ToList(),
            FoodForecast.SatietyById(items));
    }
}

/// <summary>The built facts JSON and the lists it closes over.</summary>
public sealed record BuiltFacts(string Json, LiveLists Lists);

/// <summary>
///     Builds the page facts in steps, so the caller can spread the work over frames.
/// </summary>
public static class FactsBuild
{
    /// <summary>
    ///     Runs the build on the thread pool.
    /// </summary>
    public static readonly Func<Func<BuiltFacts>, Task<BuiltFacts>> OnWorker = work => Task.Run(work);

    /// <summary>
    ///     One frame of work per step: fill the text snapshot if it is not filled yet, then build the facts and
    ///     their lists through <paramref name="run" /> and wait until that finishes.
    /// </summary>
    /// <param name="run">Where the build runs.</param>
    /// <param name="done">Gets the built facts.</param>
    public static IEnumerable<bool> Steps(
        GameTables tables,
        TextSnapshot text,
        IGameText source,
        Features features,
        Func<Func<BuiltFacts>, Task<BuiltFacts>> run,
        Action<BuiltFacts> done)
    {
        // A snapshot that is already filled is reused, so later builds skip straight to the worker
        // step.
        if (!text.IsFilled)
        {
            foreach (bool step in text.Fill(tables, source))
            {
                yield return step;
            }
        }

        // The delegate reads tables and text from the runner's thread, so they must not change
        // while it runs.
        Task<BuiltFacts> build = run(() => new BuiltFacts(PageFacts.Build(tables, text, features), LiveLists.From(tables.Items)));
        // Yields false each frame until the task ends; the caller must keep enumerating to reach
        // done.
        while (!build.IsCompleted)
        {
            yield return false;
        }

        // GetResult rethrows a failed build's exception into the enumeration, and done is then not
        // called.
        done(build.GetAwaiter().GetResult());
    }
}
