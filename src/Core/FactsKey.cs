/*
 * Value identity of a built fact set: record equality compares the world, the language and whether
 * a player is present.
 */
using UnityEngine;

namespace InfoPack.Core;

public readonly record struct FactsKey(long World, string Language, bool HasPlayer = true);
