/*
 * Builds a cached snapshot of the game's configuration tables for an information overlay, and
 * spreads the work over many small steps. Read is an iterator that the caller advances step by
 * step, and it hands the finished GameTables to a callback at the end. Each table reader fills its
 * own collection and runs inside Guarded, which reports a failure once, empties that collection
 * and marks the attempt as failed. A stamp of table identities, versions and counts decides
 * whether the kept snapshot can be reused. Brewing and fuel values are read again on every call
 * and are never cached.
 */
using System;
using System.Collections.Generic;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle.Logic;
using InfoPack.Core;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace InfoPack.Adapters;

internal sealed class GameTableReader
{
    /// <summary>
    /// Compared with Config_Item.Category to set the codex-food flag on item rows.
    /// </summary>
    private const int FoodCategory = 1;
    /// <summary>
    /// Compared with ElectricalType in FuelBurners; rows of this type go to the generator list.
    /// </summary>
    private const int GeneratorType = 3;
    /// <summary>
    /// Compared with ElectricalType in FuelBurners; rows of this type go to the heater list.
    /// </summary>
    private const int HeaterType = 7;

    private readonly Action<string> _log;
    /// <summary>
    /// The last snapshot whose readers all succeeded, or null when none is kept or a rebuild is
    /// under way.
    /// </summary>
    private GameTables? _kept;
    private readonly HashSet<string> _reportedFailures = new();
    /// <summary>
    /// Scratch stamp, overwritten at the start of every Read call.
    /// </summary>
    private readonly List<long> _readStamp = new();
    /// <summary>
    /// The stamp taken when _kept was built; it is only replaced together with _kept.
    /// </summary>
    private List<long> _keptStamp = new();

    public GameTableReader(Action<string> log)
    {
        _log = log;
    }

    /// <summary>
    /// Applies the same readiness test that Read uses before it does any work, so a caller can
    /// check readiness without starting a read.
    /// </summary>
    public bool IsLoaded()
    {
        var items = GameSingleton.Existing<ConfigManager>()?._Config_Item_Dict;
        return items is not null && items.Count > 0;
    }

    /// <summary>
    /// Each yielded true is one small unit of work, and the caller must run the enumeration to its
    /// end before done is invoked. When the config or its item table is missing or empty, nothing
    /// is yielded and done is never called.
    /// </summary>
    public IEnumerable<bool> Read(Action<GameTables> done)
    {
        var config = GameSingleton.Existing<ConfigManager>();
        var items = config?._Config_Item_Dict;
        if (config is null || items is null || items.Count == 0)
        {
            yield break;
        }

        // The stamp is taken before any rows are read, so tables that change while a read is in
        // progress will not match on the next call and will be read again.
        Stamp(config, _readStamp);
        var tables = _kept;
        if (tables is null || !Same(_readStamp, _keptStamp))
        {
            // Dropping the cache first means a rebuild that is abandoned or fails leaves nothing
            // stale behind, and the next call starts over.
            _kept = null;
            var attempt = new Attempt();
            var itemRows = new List<ItemRow>();
            var yields = new Dictionary<int, IReadOnlyList<Yield>>();
            var production = new List<ProductionRecipe>();
            var cooking = new List<CookingRecipe>();
            var brew = new List<IReadOnlyList<int>>();
            var talents = new List<TalentRow>();
            var buffs = new Dictionary<int, float>();
            var plants = new Dictionary<int, PlantRow>();
            var loot = new List<LootFurniture>();
            var groups = new Dictionary<int, IReadOnlyList<int>>();
            var places = new List<Placement>();
            var aidItems = new HashSet<int>();
            var trapBait = new Dictionary<int, string>();
            var robotModules = new Dictionary<int, int>();

            // This copy keeps the stamp from the start of this read, because _readStamp is reused
            // by every later call.
            var stamp = new List<long>(_readStamp);
            foreach (var _ in Guarded("item table", Items(config, items, itemRows), itemRows.Clear, attempt)) yield return true;
            // This must come after the item table, because it walks itemRows; if the item table
            // failed, those rows were cleared and no yields are produced.
            foreach (var _ in Guarded("shred yields", ShredYields(config, itemRows, yields), yields.Clear, attempt)) yield return true;
            foreach (var _ in Guarded("workbench recipes", Production(config, production), production.Clear, attempt)) yield return true;
            foreach (var _ in Guarded("cooking recipes", Cooking(config, cooking), cooking.Clear, attempt)) yield return true;
            foreach (var _ in Guarded("brew barrels", BrewProducts(config, brew), brew.Clear, attempt)) yield return true;
            foreach (var _ in Guarded("talent table", Talents(config, talents), talents.Clear, attempt)) yield return true;
            foreach (var _ in Guarded("buff table", BuffDurations(config, buffs), buffs.Clear, attempt)) yield return true;
            foreach (var _ in Guarded("plant table", Plants(config, plants), plants.Clear, attempt)) yield return true;
            foreach (var _ in Guarded("furniture loot", FurnitureLoot(config, loot), loot.Clear, attempt)) yield return true;
            foreach (var _ in Guarded("loot groups", LootGroups(config, groups), groups.Clear, attempt)) yield return true;
            foreach (var _ in Guarded("furniture placements", Placements(config, places), places.Clear, attempt)) yield return true;

            foreach (var _ in Guarded("relief request demands", AidDemandItems(config, aidItems), aidItems.Clear, attempt)) yield return true;
            foreach (var _ in Guarded("trap bait table", TrapBait(config, trapBait), trapBait.Clear, attempt)) yield return true;
            foreach (var _ in Guarded("robot module table", RobotModules(config, robotModules), robotModules.Clear, attempt)) yield return true;
            // A failed attempt still delivers its tables, with the failing pieces empty, but it is
            // not cached, so the next call retries every reader.
            tables = new GameTables(itemRows, production, cooking, brew, yields, talents, buffs, plants, loot, groups, places)
            {
                AidDemandItems = aidItems,
                TrapBait = trapBait,
                RobotModules = robotModules
            };
            if (!attempt.HasFailed)
            {
                _kept = tables;
                _keptStamp = stamp;
            }
        }

        // The with expression builds a copy, so the per-call brewing and fuel values never end up
        // in the cached snapshot.
        done(tables with
        {
            Brewing = Guarded("brew settings", BrewSettings, BrewRules.Default),
            Fuel = Guarded("fuel burners", () => FuelBurners(config), FuelRates.None),
        });
    }

    /// Identifies the loaded config and the state of every table the rows are built from.
    private static void Stamp(ConfigManager config, List<long> into)
    {
        // With all 13 tables loaded, the stamp holds 1 + 13 × 3 = 40 values; a missing table adds
        // a single 0, so the length changes as well.
        into.Clear();
        into.Add(config.Pointer.ToInt64());
        Stamp(into, config._Config_Item_Dict);
        Stamp(into, config._Config_ProductionList_Dict);
        Stamp(into, config._Config_CookingRecipe_Dict);
        Stamp(into, config._Config_Furniture_Dict);
        Stamp(into, config._Config_Talent_Dict);
        Stamp(into, config._Config_Buff_Dict);
        Stamp(into, config._Config_Plant_Dict);
        Stamp(into, config._Config_RandomGroup_Dict);
        Stamp(into, config._Config_GuidanceFurniture_Dict);
        Stamp(into, config._Config_AidCommission_Dict);
        Stamp(into, config._Config_AidDemandPool_Dict);
        Stamp(into, config._Config_TrapBait_Dict);
        Stamp(into, config._Config_RobotModule_Dict);
    }

    /// <summary>
    /// The table's pointer, its _version and its Count together detect a replaced table, a changed
    /// table or a resized table.
    /// </summary>
    private static void Stamp<TKey, TValue>(List<long> into, Il2CppSystem.Collections.Generic.Dictionary<TKey, TValue>? table)
    {
        if (table is null)
        {
            into.Add(0);
            return;
        }

        into.Add(table.Pointer.ToInt64());
        into.Add(table._version);
        into.Add(table.Count);
    }

    /// <summary>
    /// Two stamps match only when they have the same length and every value is equal in order.
    /// </summary>
    private static bool Same(List<long> a, List<long> b)
    {
        if (a.Count != b.Count)
        {
            return false;
        }

        for (var i = 0; i < a.Count; i++)
        {
            if (a[i] != b[i])
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Copies the non-null values into a managed list. Readers call this before their first yield,
    /// so later steps walk a fixed list.
    /// </summary>
    private static List<T> Rows<T>(Il2CppSystem.Collections.Generic.Dictionary<int, T> table) where T : Il2CppObjectBase
    {
        var rows = new List<T>(table.Count);
        var values = table.Values.GetEnumerator();
        while (values.MoveNext())
        {
            var row = values.Current;
            if (row is not null)
            {
                rows.Add(row);
            }
        }

        return rows;
    }

    /// <summary>
    /// Collects item ids that relief requests can demand, taken from both the commission table and
    /// the demand pool. A missing table throws, which counts as a failed attempt.
    /// </summary>
    private static IEnumerable<bool> AidDemandItems(ConfigManager config, HashSet<int> items)
    {
        var commissions = Rows(config._Config_AidCommission_Dict ?? throw new InvalidOperationException("the game has no relief request table loaded"));
        var pool = Rows(config._Config_AidDemandPool_Dict ?? throw new InvalidOperationException("the game has no relief demand pool loaded"));
        yield return true;

        foreach (var commission in commissions)
        {
            var ids = Ints(commission.DemandItemIds);
            var kinds = Ints(commission.DemandKinds);
            for (var slot = 0; slot < ids.Count; slot++)
            {
                // A slot counts when its id is positive and its kind is 0 or missing. For example,
                // ids [12, 0, 40] with kinds [0, 1] add 12, skip 0, and add 40 because slot 2 has
                // no kind.
                if (ids[slot] > 0 && (slot >= kinds.Count || kinds[slot] == 0))
                {
                    items.Add(ids[slot]);
                }
            }

            yield return true;
        }

        foreach (var entry in pool)
        {
            // Pool entries follow the same rule: the kind must be 0 and the item id must be
            // positive.
            if (entry.Kind == 0 && entry.ItemId > 0)
            {
                items.Add(entry.ItemId);
            }

            yield return true;
        }
    }

    private static IEnumerable<bool> TrapBait(ConfigManager config, Dictionary<int, string> bait)
    {
        var rows = Rows(config._Config_TrapBait_Dict ?? throw new InvalidOperationException("the game has no trap bait table loaded"));
        yield return true;
        foreach (var entry in rows)
        {
            var effect = entry.Effect_Des;
            // Rows with a null or empty effect description get no entry. If two rows share an ID,
            // the later row wins.
            if (!string.IsNullOrEmpty(effect))
            {
                bait[entry.ID] = effect;
            }

            yield return true;
        }
    }

    private static IEnumerable<bool> RobotModules(ConfigManager config, Dictionary<int, int> modules)
    {
        var rows = Rows(config._Config_RobotModule_Dict ?? throw new InvalidOperationException("the game has no robot module table loaded"));
        yield return true;
        foreach (var entry in rows)
        {
            // Maps each module ID to its Level; a repeated ID keeps the last row read.
            modules[entry.ID] = entry.Level;
            yield return true;
        }
    }

    private static IEnumerable<bool> Items(ConfigManager config, Il2CppSystem.Collections.Generic.Dictionary<int, Config_Item> table, List<ItemRow> rows)
    {
        var items = Rows(table);
        // Sets the capacity once, so adding one row per item never grows the list.
        rows.Capacity = items.Count;
        yield return true;
        foreach (var item in items)
        {
            // An item counts as cookable when CanCook is set or any of its three food tags is
            // positive. The rot product is the first id in the list, or 0 when the list is empty.
            rows.Add(new ItemRow(
                item.ID,
                item.Category,
                item.TradeValue,
                config.IsShredableItem(item.ID),
                item.CanCook || item.FoodTag1 > 0 || item.FoodTag2 > 0 || item.FoodTag3 > 0,
                !item.CantUse,
                item.Burnable,
                item.CanBrew,
                item.Plant > 0,
                item.Trap > 0,
                item.TargetFurnitureID > 0,
                new[] { item.ValueDisplay1, item.ValueDisplay2, item.ValueDisplay3, item.ValueDisplay4, item.ValueDisplay5 },
                item.weight,
                item.Life,
                First(item.It_Rot_Product_Id),
                item.BurnValue,
                item.CutProductId,
                item.Plant,
                item.WebIcon ?? "",
                item.Category == FoodCategory && item.InCodex,
                item.UseTimes));
            yield return true;
        }
    }

    /// <summary>
    /// Unlike the other readers, this one does not yield before its loop, and it yields once for
    /// each shreddable item rather than for each row.
    /// </summary>
    private static IEnumerable<bool> ShredYields(
        ConfigManager config,
        List<ItemRow> items,
        Dictionary<int, IReadOnlyList<Yield>> yields)
    {
        foreach (var item in items)
        {
            if (!item.IsShreddable)
            {
                continue;
            }

            var raw = config.GetShredYields(item.Id);
            var row = new List<Yield>();
            // A null yield list still records an empty entry, so every shreddable item gets a key.
            for (var i = 0; raw is not null && i < raw.Count; i++)
            {
                var yield = raw[i];
                if (yield is not null)
                {
                    row.Add(new Yield(yield.ConfigId, yield.Count));
                }
            }

            yields[item.Id] = row;
            yield return true;
        }
    }

    /// <summary>
    /// When the table is missing, this reader ends with no rows and does not count as a failure,
    /// unlike the readers that throw. The cooking and brew readers behave the same way.
    /// </summary>
    private static IEnumerable<bool> Production(ConfigManager config, List<ProductionRecipe> recipes)
    {
        var table = config._Config_ProductionList_Dict;
        if (table is null)
        {
            yield break;
        }

        var rows = Rows(table);
        yield return true;
        foreach (var row in rows)
        {
            recipes.Add(new ProductionRecipe(
                Ints(row.MaterialList),
                ConfigManager.IsShredOnlyRecipe(row),
                First(row.ProductID),
                row.IsUseable));
            yield return true;
        }
    }

    private static IEnumerable<bool> Cooking(ConfigManager config, List<CookingRecipe> recipes)
    {
        var table = config._Config_CookingRecipe_Dict;
        if (table is null)
        {
            yield break;
        }

        var rows = Rows(table);
        yield return true;
        foreach (var row in rows)
        {
            recipes.Add(new CookingRecipe(
                row.ID,
                Ints(row.SpecificItems),
                row.NormalItemID,
                row.GoodItemID,
                row.PerfectItemID,
                row.FailItemID,
                row.CookTime));
            yield return true;
        }
    }

    /// <summary>
    /// Keeps only the furniture whose RotProductOverride list is non-empty; each kept list becomes
    /// one entry.
    /// </summary>
    private static IEnumerable<bool> BrewProducts(ConfigManager config, List<IReadOnlyList<int>> lists)
    {
        var table = config._Config_Furniture_Dict;
        if (table is null)
        {
            yield break;
        }

        var furniture = Rows(table);
        yield return true;
        foreach (var row in furniture)
        {
            var ids = Ints(row.RotProductOverride);
            if (ids.Count > 0)
            {
                lists.Add(ids);
            }

            yield return true;
        }
    }

    /// <summary>
    /// Reads both tier thresholds through out parameters, together with the satiety per bottle.
    /// Guarded in Read falls back to BrewRules.Default if any of these throws.
    /// </summary>
    private static BrewRules BrewSettings()
    {
        Furniture.GetEffectiveTierThresholds(out var tierP1, out var tierP2);
        return new BrewRules(
            tierP1,
            tierP2,
            Furniture.GetEffectiveSatietyPerBottle());
    }

    /// <summary>
    /// Groups the fuel rates of furniture that has fuel slots: cooking furniture, heaters and
    /// generators. Electrical rows of any other type are ignored. A missing table throws, and Read
    /// then uses FuelRates.None.
    /// </summary>
    private static FuelRates FuelBurners(ConfigManager config)
    {
        var cooking = config._Config_FurnitureCook_Dict ?? throw new InvalidOperationException("the game has no cooking furniture table loaded");
        var electrical = config._Config_FurnitureElectrical_Dict ?? throw new InvalidOperationException("the game has no electrical furniture table loaded");
        var cook = new List<float>();
        var heater = new List<float>();
        var generator = new List<float>();

        var cooks = cooking.Values.GetEnumerator();
        while (cooks.MoveNext())
        {
            var row = cooks.Current;
            if (row is not null && row.FuelSlotCount > 0)
            {
                cook.Add(row.FuelRate);
            }
        }

        var machines = electrical.Values.GetEnumerator();
        while (machines.MoveNext())
        {
            var row = machines.Current;
            if (row is null || row.FuelSlotCount <= 0)
            {
                continue;
            }
            if (row.ElectricalType == HeaterType)
            {
                heater.Add(row.FuelRate);
            }
            else if (row.ElectricalType == GeneratorType)
            {
                generator.Add(row.FuelRate);
            }
        }

        // The two saving ratios go through Saving, so a failing lookup only removes the saving and
        // does not discard the burner lists.
        return new FuelRates(
            cook,
            Saving(() => Furniture.GetTalentEffectRatio("Buff/AE_FuelSavingMultiplier")),
            heater,
            generator,
            Saving(() => PowerManager.GetTalentEffectRatio("Buff/AE_GeneratorFuelSaving")));
    }

    /// <summary>
    /// Returns 0 when the read throws, so no saving is applied; nothing is logged.
    /// </summary>
    private static float Saving(Func<float> read)
    {
        try { return read(); } catch (Exception) { return 0f; }
    }

    private static IEnumerable<bool> Talents(ConfigManager config, List<TalentRow> talents)
    {
        var table = config._Config_Talent_Dict ?? throw new InvalidOperationException("the game has no talent table loaded");
        var rows = Rows(table);
        yield return true;
        foreach (var row in rows)
        {
            talents.Add(new TalentRow(row.ID, row.Type, row.BuffID));
            yield return true;
        }
    }

    private static IEnumerable<bool> BuffDurations(ConfigManager config, Dictionary<int, float> durations)
    {
        var table = config._Config_Buff_Dict ?? throw new InvalidOperationException("the game has no buff table loaded");
        var rows = Rows(table);
        yield return true;
        foreach (var row in rows)
        {
            durations[row.ID] = row.BuffDuring;
            yield return true;
        }
    }

    private static IEnumerable<bool> Plants(ConfigManager config, Dictionary<int, PlantRow> plants)
    {
        var table = config._Config_Plant_Dict ?? throw new InvalidOperationException("the game has no plant table loaded");
        var rows = Rows(table);
        yield return true;
        foreach (var row in rows)
        {
            // Gain is copied into a managed list; a null Gain gives an empty list.
            plants[row.ID] = new PlantRow(row.ID, row.GrowthTime, row.HarvestTime, row.LightNeed, row.ColdResistance, Ints(row.Gain), row.Seed_Rate);
            yield return true;
        }
    }

    private static IEnumerable<bool> FurnitureLoot(ConfigManager config, List<LootFurniture> furnitureWithLoot)
    {
        var table = config._Config_Furniture_Dict ?? throw new InvalidOperationException("the game has no furniture table loaded");
        var rows = Rows(table);
        yield return true;
        foreach (var row in rows)
        {
            var ids = new List<int>();
            // Merges the five loot group ids, dropping zeros and repeats while keeping their
            // order. For example, 5, 0, 5, 9, 0 becomes [5, 9].
            foreach (var id in new[] {
                row.LootRandomGroupId,
                row.LootRandomGroupId_P1,
                row.LootRandomGroupId_P2,
                row.LootRandomGroupId_P3,
                row.LootRandomGroupId_P4
            })
            {
                if (id > 0 && !ids.Contains(id))
                {
                    ids.Add(id);
                }
            }

            // Furniture with no loot group gets no entry.
            if (ids.Count > 0)
            {
                furnitureWithLoot.Add(new LootFurniture(row.ID, ids));
            }

            yield return true;
        }
    }

    private static IEnumerable<bool> LootGroups(ConfigManager config, Dictionary<int, IReadOnlyList<int>> groups)
    {
        var table = config._Config_RandomGroup_Dict ?? throw new InvalidOperationException("the game has no loot group table loaded");
        var rows = Rows(table);
        yield return true;
        foreach (var row in rows)
        {
            groups[row.ID] = Ints(row.IdList);
            yield return true;
        }
    }

    private static IEnumerable<bool> Placements(ConfigManager config, List<Placement> placements)
    {
        var table = config._Config_GuidanceFurniture_Dict ?? throw new InvalidOperationException("the game has no furniture placement table loaded");
        var rows = Rows(table);
        yield return true;
        foreach (var row in rows)
        {
            placements.Add(new Placement(row.FurnitureId, row.MapPointID));
            yield return true;
        }
    }

    /// <summary>
    /// Always returns a new managed list; a null source gives an empty one.
    /// </summary>
    private static List<int> Ints(Il2CppSystem.Collections.Generic.List<int>? list)
    {
        var result = new List<int>();
        for (var i = 0; list is not null && i < list.Count; i++)
        {
            result.Add(list[i]);
        }

        return result;
    }

    /// <summary>
    /// Returns 0 when the list is null or empty.
    /// </summary>
    private static int First(Il2CppSystem.Collections.Generic.List<int>? list)
    {
        return list is not null && list.Count > 0 ? list[0] : 0;
    }

    /// Walks one reader's steps; when a step throws, the failure is reported once,
    /// the partial output is cleared and the attempt is marked as failed.
    private IEnumerable<bool> Guarded(string what, IEnumerable<bool> steps, Action clear, Attempt attempt)
    {
        // The using statement disposes the inner reader even if the caller stops enumerating
        // early.
        using var each = steps.GetEnumerator();
        for (;;)
        {
            bool more;
            Exception? failure = null;
            // Only MoveNext sits inside the try, because C# does not allow yield return inside a
            // try block that has a catch clause. After a failure, more is false and the loop ends.
            try { more = each.MoveNext(); }
            catch (Exception caught) { more = false; failure = caught; }
            if (failure is not null)
            {
                Report(what, failure);
                // Clearing the output means a half-filled collection is never delivered.
                clear();
                attempt.HasFailed = true;
            }

            if (!more)
            {
                break;
            }

            yield return each.Current;
        }
    }

    /// <summary>
    /// The synchronous variant: it runs the read in one step and returns empty when the read
    /// throws. It does not mark any attempt as failed.
    /// </summary>
    private T Guarded<T>(string what, Func<T> read, T empty)
    {
        try
        {
            return read();
        }
        catch (Exception failure)
        {
            Report(what, failure);
            return empty;
        }
    }

    private void Report(string what, Exception ex)
    {
        // Failures are deduplicated by table name for the whole life of this reader, so a table
        // that fails on every rebuild is logged only once, and a later success does not reset
        // this.
        if (_reportedFailures.Add(what))
        {
            _log($"could not read the {what}, the pieces built from it show nothing (reported once): {ex}");
        }
    }

    /// <summary>
    /// A reference type, so the iterator readers can set the flag; C# iterators cannot take ref
    /// parameters.
    /// </summary>
    private sealed class Attempt
    {
        public bool HasFailed;
    }
}
