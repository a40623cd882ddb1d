/*
 * Models the ways an item can be transformed as a closed family of immutable records: bench
 * crafting with an ingredient list, timed cooking in a pot, and jug brewing, whose outcome when
 * brewed alone sits in a separate BrewAlone record. Callers tell the cases apart by matching on
 * the nested record type.
 */
namespace InfoPack.Core;

using System.Collections.Generic;

/// <summary>Denotes how an item can be used in crafting or otherwise transforming.</summary>
public abstract record ItemUse {
    /// <summary>
    /// The private constructor means only the records nested here can derive from ItemUse, so a
    /// switch over Bench, Cook and Brew covers every case.
    /// </summary>
    private ItemUse() { }

    /// <summary>
    /// Denotes how an item can be crafted on a bench.
    /// </summary>
    /// <param name="Product">ID of the item being crafted.</param>
    /// <param name="Needs">Required ingredients.</param>
    public sealed record Bench(int Product, IReadOnlyList<Ingredient> Needs) : ItemUse;

    /// <summary>Denotes how an item can be cooked in a pot.</summary>
    /// <param name="Dish">ID of the dish being cooked.</param>
    /// <param name="Seconds">Time it takes to cook, in seconds.</param>
    public sealed record Cook(int Dish, int Seconds) : ItemUse;

    /// <summary>Denotes how an item can be crafted from brewing in a jug.</summary>
    /// <param name="Satiety">How much hunger should be satisfied after drinking fully.</param>
    /// <param name="Mood">How good should emotion be set to after drinking fully.</param>
    /// <param name="Alone">What can be made when the item is brewed on its own.</param>
    public sealed record Brew(double Satiety, double Mood, BrewAlone Alone) : ItemUse;
}

/// <summary>Denotes what can be made when an item is brewed on its own.</summary>
/// <param name="Quality">Magnitude of the status effect of drinking the product.</param>
/// <param name="Product">ID of the product.</param>
/// <param name="ItemsPerBottle">How many full servings the product contains.</param>
public sealed record BrewAlone(double Quality, int Product, int ItemsPerBottle);
