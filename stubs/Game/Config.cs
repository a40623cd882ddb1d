/*
 * Stand-in for the game: its configuration side (GameCore.HotUpdate). The singletons, the config
 * manager with its tables and rows, the settings, the constant texts, the workbench drawer and
 * basket rules, and the item instances held in the item cache. Every table and rule answers from
 * the loaded save (SaveGame).
 */
using Il2CppInterop.Runtime.InteropTypes;

namespace GameCore.HotUpdate
{
    using Il2CppSystem.Collections.Generic;

    /// <summary>A game-wide singleton: made on first use, replaced when a save is loaded.</summary>
    public abstract class BaseSingleton<T> : Il2CppObjectBase where T : BaseSingleton<T>, new()
    {
        private static T? _Instance;

        public static bool IsInstanceCreated => _Instance != null;

        public static T Instance => _Instance ??= new T();

        internal static void Set(T instance) => _Instance = instance;
    }

    public sealed class ConfigManager : BaseSingleton<ConfigManager>
    {
        public Dictionary<int, Config_Item>? _Config_Item_Dict;
        public Dictionary<int, Config_ProductionList>? _Config_ProductionList_Dict;
        public Dictionary<int, Config_CookingRecipe>? _Config_CookingRecipe_Dict;
        public Dictionary<int, Config_Furniture>? _Config_Furniture_Dict;
        public Dictionary<int, Config_Talent>? _Config_Talent_Dict;
        public Dictionary<int, Config_Buff>? _Config_Buff_Dict;
        public Dictionary<int, Config_Plant>? _Config_Plant_Dict;
        public Dictionary<int, Config_RandomGroup>? _Config_RandomGroup_Dict;
        public Dictionary<int, Config_GuidanceFurniture>? _Config_GuidanceFurniture_Dict;
        public Dictionary<int, Config_MapPoint>? _Config_MapPoint_Dict;
        public Dictionary<int, Config_AidCommission>? _Config_AidCommission_Dict;
        public Dictionary<int, Config_AidDemandPool>? _Config_AidDemandPool_Dict;
        public Dictionary<int, Config_TrapBait>? _Config_TrapBait_Dict;
        public Dictionary<int, Config_RobotModule>? _Config_RobotModule_Dict;
        public Dictionary<int, Config_FurnitureCook>? _Config_FurnitureCook_Dict;
        public Dictionary<int, Config_FurnitureElectrical>? _Config_FurnitureElectrical_Dict;

        /// <summary>The shred table: item id to (yield id, count) pairs.</summary>
        internal System.Collections.Generic.Dictionary<int, int[][]> Shred = new();
        /// <summary>The text tables: key to one text per language, in Languages' order.</summary>
        internal System.Collections.Generic.Dictionary<string, string[]> Texts = new();
        internal string[] Languages = System.Array.Empty<string>();

        public bool IsShredableItem(int id) => Shred.ContainsKey(id);

        /// <summary>What shredding one of the item gives, or null for an item that cannot be shredded.</summary>
        public List<ShredYield>? GetShredYields(int id) =>
            Shred.TryGetValue(id, out var yields)
                ? new List<ShredYield>(yields.Select(pair => new ShredYield { ConfigId = pair[0], Count = pair[1] }))
                : null;

        /// <summary>A recipe that only shreds: every material can be shredded and every product is one of their yields.</summary>
        public static bool IsShredOnlyRecipe(Config_ProductionList row)
        {
            var config = Instance;
            var materials = row.MaterialList;
            if (materials == null || materials.Count == 0) return false;
            var yields = new HashSet<int>();
            for (var i = 0; i < materials.Count; i++)
            {
                if (!config.Shred.TryGetValue(materials[i], out var pairs)) return false;
                foreach (var pair in pairs) yields.Add(pair[0]);
            }
            for (var i = 0; row.ProductID != null && i < row.ProductID.Count; i++)
                if (!yields.Contains(row.ProductID[i])) return false;
            return true;
        }

        /// <summary>The key's text in the current language; a key with no text comes back as itself.</summary>
        public string GetLocalTxt(string key) => Text(key) ?? key;

        internal string? Text(string key)
        {
            var column = System.Array.IndexOf(Languages, SettingManager.Instance.GetLanguageKey());
            return column >= 0 && Texts.TryGetValue(key, out var texts) && column < texts.Length ? texts[column] : null;
        }
    }

    /// <summary>One row of a config table, keyed by its ID.</summary>
    public abstract class ConfigRow : Il2CppObjectBase
    {
        public int ID;
    }

    public sealed class Config_Item : ConfigRow
    {
        public string? ItemName, ItemName_Local, ItemDes1, ItemDes1_Local, WebIcon;
        public int Category, TradeValue, FoodTag1, FoodTag2, FoodTag3, Plant, Trap, TargetFurnitureID;
        public bool CanCook, CantUse, Burnable, CanBrew, InCodex;
        public float ValueDisplay1, ValueDisplay2, ValueDisplay3, ValueDisplay4, ValueDisplay5;
        public int weight, Life, BurnValue, CutProductId;
        public int UseTimes = 1;
        public List<int>? It_Rot_Product_Id;
    }

    public sealed class ShredYield : Il2CppObjectBase
    {
        public int ConfigId, Count;
    }

    public sealed class Config_ProductionList : ConfigRow
    {
        public List<int>? MaterialList, ProductID;
        public bool IsUseable = true;
    }

    public sealed class Config_CookingRecipe : ConfigRow
    {
        public List<int>? SpecificItems;
        public int NormalItemID, GoodItemID, PerfectItemID, FailItemID, CookTime;
    }

    public sealed class Config_Furniture : ConfigRow
    {
        public string? Name, Name_Local;
        public List<int>? RotProductOverride;
        public int LootRandomGroupId, LootRandomGroupId_P1, LootRandomGroupId_P2, LootRandomGroupId_P3, LootRandomGroupId_P4;
    }

    public sealed class Config_Talent : ConfigRow
    {
        public int Type, BuffID;
    }

    public sealed class Config_Buff : ConfigRow
    {
        public float BuffDuring;
    }

    public sealed class Config_Plant : ConfigRow
    {
        public int GrowthTime, HarvestTime, LightNeed, ColdResistance;
        public List<int>? Gain;
        public float Seed_Rate;
    }

    public sealed class Config_RandomGroup : ConfigRow
    {
        public List<int>? IdList;
    }

    public sealed class Config_GuidanceFurniture : ConfigRow
    {
        public int FurnitureId, MapPointID;
    }

    public sealed class Config_MapPoint : ConfigRow
    {
        public string? Name, Name_Local;
    }

    public sealed class Config_AidCommission : ConfigRow
    {
        public List<int>? DemandItemIds, DemandKinds;
    }

    public sealed class Config_AidDemandPool : ConfigRow
    {
        public int Kind, ItemId;
    }

    public sealed class Config_TrapBait : ConfigRow
    {
        public string? Effect_Des;
    }

    public sealed class Config_RobotModule : ConfigRow
    {
        public int Level;
    }

    public sealed class Config_FurnitureCook : ConfigRow
    {
        public int FuelSlotCount;
        public float FuelRate;
    }

    public sealed class Config_FurnitureElectrical : ConfigRow
    {
        public int FuelSlotCount, ElectricalType;
        public float FuelRate;
    }

    public sealed class SettingManager : BaseSingleton<SettingManager>
    {
        internal string LanguageKey = "English";

        public string GetLanguageKey() => LanguageKey;

        public bool IsChinese() => LanguageKey.StartsWith("Chinese", StringComparison.Ordinal);
    }

    public static class ConstantTextTools
    {
        /// <summary>The fixed text's wording in the current language, or empty when it has none.</summary>
        public static string ToConstantTextOrEmpty(string textId) => ConfigManager.Instance.Text(textId) ?? "";
    }

    public static class WorkbenchDrawerConfig
    {
        /// <summary>The owner id the workbench drawer's items are kept under in the item cache.</summary>
        public const long DrawerOwnerId = 9;
    }

    public static class NeighborRules
    {
        /// <summary>The furniture id of the basket neighbours leave things in.</summary>
        public static int GetBasketFurnitureId() => SaveGame.Loaded.World.BasketFurnitureId;
    }

    /// <summary>One stack of items held by an owner (the player, the drawer, a piece of furniture).</summary>
    public sealed class Data_Item : Il2CppObjectBase
    {
        public long InstanceId, OwnerId;
        public int ItemConfigId, ItemCount;
    }
}
