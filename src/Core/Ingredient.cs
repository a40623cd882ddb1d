namespace InfoPack.Core;

/// <summary>One recipe side</summary>
public readonly record struct Ingredient(int ConfigId, int Count);
