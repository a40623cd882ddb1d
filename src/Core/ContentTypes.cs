/*
 * Immutable records that refer to items only by integer id, so item rows, station recipes and
 * cooking recipes link through shared ids. CookingRecipe derives its possible dishes from its four
 * outcome ids.
 */
using System.Collections.Generic;
using System.Linq;

namespace InfoPack.Core;

/// <summary>One row of the Item page.</summary>
public sealed record ItemRow(
    int Id,
    int Category,
    int TradeValue,
    bool IsShreddable,
    bool IsEdible,
    bool IsUsable,
    bool IsBurnable,
    bool CanBrew,
    bool IsSeed,
    bool IsTrap,
    bool PlacesFurniture,
    IReadOnlyList<float> Stats,
    int Weight = 0,
    int ShelfLifeDays = 0,
    int RotProduct = 0,
    int BurnValue = 0,
    int CutProduct = 0,
    int PlantId = 0,
    string Icon = "",
    bool InFoodCodex = false,
    int UseTimes = 1);

/// <summary>A recipe placed in a station's manual: produces one <paramref name="Product"/> from
/// the listed <paramref name="Materials"/>.</summary>
public sealed record ProductionRecipe(IReadOnlyList<int> Materials, bool IsShredOnly, int Product = 0, bool IsListed = true);

/// <summary>Cooking pot recipe: the specific items it takes and the dish ids it can produce.</summary>
public sealed record CookingRecipe(int Id, IReadOnlyList<int> SpecificItems, int NormalItemId,
    int GoodItemId, int PerfectItemId, int FailItemId, int CookTime = 0)
{
    /// <summary>
    /// Keeps the order normal, good, perfect, fail and drops ids of zero or below. It is rebuilt on
    /// each access.
    /// </summary>
    public IEnumerable<int> Results =>
        new[] { NormalItemId, GoodItemId, PerfectItemId, FailItemId }.Where(id => id > 0);

    /// <summary>
    /// The first positive id in that order. For example, normal 0 and good 12 give 12. It is 0 when
    /// no outcome id is positive.
    /// </summary>
    public int Dish => Results.FirstOrDefault();
}
