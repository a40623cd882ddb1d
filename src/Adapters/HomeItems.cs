/*
 * Collects, for each read, the ordered list of storage places at home and the item stacks inside
 * each one. It takes them from the game's item cache, which is keyed by owner id and then by item
 * instance id. TryRead must run first: it clears and rebuilds the storage ids, the furniture
 * catalogue ids and the cached item dictionary that StacksIn and StorageName depend on. When
 * _isDirect is set, the pointer-based routines are tried first and the proxy-object walk is the
 * fallback. StorageName turns a storage id into display text using the game's own wording.
 * ConfigOfInstance reads the cache fresh, so it works without a prior TryRead.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Il2CppInterop.Runtime;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle.Logic;
using GameCore.HotUpdate.ReduxUI;
using InfoPack.Core;

namespace InfoPack.Adapters
{
    /// <summary>
    /// The stack-level contents of every place the base has: the player's bag, the
    /// workbench drawer, and the storage furniture laid out at home. Counts are
    /// taken from the game's own item cache.
    /// </summary>
    internal sealed partial class HomeItems : IHomeItems
    {
        // The game's two storage places are named in its own text tables, so reading
        // them by id keeps the words in the language the player chose.
        private const string InventoryTextId = "ToolTable_0";
        private const string WorkbenchDrawerTextId = "ToolTable_14";

        private readonly Action<string> _log;

        // The state the cache lives in, looked up once rather than each time.
        private Il2CppSystem.Type? _itemStateType;
        /// <summary>
        /// The outer key is a storage owner's id and the inner key is an item instance id. The
        /// cache is replaced on every TryRead and is null when no game is loaded.
        /// </summary>
        private Il2CppSystem.Collections.Generic.Dictionary<long, Il2CppSystem.Collections.Generic.Dictionary<long, Data_Item>>? _cache;
        /// <summary>
        /// The player's instance id from the last successful read. StorageName compares against it
        /// to recognise the bag.
        /// </summary>
        private long _playerId;
        /// <summary>
        /// The storage ids in display order: bag, drawer, then furniture. _homeIds holds the same
        /// ids as a set for membership checks.
        /// </summary>
        private readonly List<long> _storageIds = new List<long>();
        private readonly HashSet<long> _homeIds = new HashSet<long>();
        /// <summary>
        /// Furniture instance id to furniture catalogue id. This is filled only by AddFurniture and
        /// is what FurnitureName looks names up by.
        /// </summary>
        private readonly Dictionary<long, int> _furnitureConfigIds = new Dictionary<long, int>();
        private bool _hasLearned;
        /// <summary>
        /// Chooses the pointer-based reads over the proxy objects. GiveUp clears it, and from then
        /// on only the proxy paths run.
        /// </summary>
        private bool _isDirect;
        /// <summary>
        /// Storage id to the raw pointer of its held list, read by StacksIn on the direct path. It
        /// is cleared at the start of every TryRead and by GiveUp.
        /// </summary>
        private readonly Dictionary<long, IntPtr> _heldByOwner = new Dictionary<long, IntPtr>();
        private RawDictionary _owners;
        private RawDictionary _held;
        private RawList _furniture;
        private IntPtr _itemClass;
        private int _ownerIdAt, _itemCountAt, _itemConfigIdAt, _instanceIdAt, _agentConfigIdAt;

        public HomeItems(Action<string> log)
        {
            _log = log;
        }

        /// <summary>
        /// True when the game's loaded state could be read this frame. False when
        /// there is no loaded game yet, which happens regularly.
        /// </summary>
        public bool TryRead()
        {
            // Everything from the previous read is cleared before any check. A read that returns
            // false therefore leaves no stale storage ids behind.
            _storageIds.Clear();
            _homeIds.Clear();
            _furnitureConfigIds.Clear();
            _heldByOwner.Clear();

            _cache = ItemCache();
            AgentManager? agents = GameSingleton.Existing<BattleLogicWorld>()?._AgentManager;
            LeadingRole? player = agents?.GetLeadingRole();
            // Any of the three missing means no loaded game. StacksIn then adds nothing, because
            // _cache is null.
            if (_cache == null || agents == null || player == null)
                return false;

            Learn(_cache);

            _playerId = player.InstanceId;
            // The bag is added first and the drawer second, giving HomeStorageIds its fixed order
            // before any furniture.
            AddStorage(_playerId);
            AddStorage(WorkbenchDrawerConfig.DrawerOwnerId);

            Il2CppSystem.Collections.Generic.List<Furniture> furniture =
                agents.GetFurnituresWithBag(agents.GetHomeMapId(), false, true, false);
            if (furniture != null && furniture.Count > 0)
            {
                // The basket furniture id is passed down so that piece is left out of the storage
                // list.
                int basketId = NeighborRules.GetBasketFurnitureId();
                // The proxy walk runs when direct reads are off, or when the direct attempt
                // returns false.
                if (!_isDirect || !TryAddFurnitureDirect(furniture.Pointer, basketId))
                    AddFurniture(furniture, basketId);
            }
            if (_isDirect)
                TryFindHeldDirect();
            return true;
        }

        /// <summary>The player's bag, the workbench drawer, then each loaded piece of furniture that could hold things.</summary>
        public IReadOnlyList<long> HomeStorageIds()
        {
            return _storageIds;
        }

        /// <summary>
        /// The raw stacks inside one storage place, in whatever order the game has them.
        /// Grouping and naming is the page's job.
        /// </summary>
        public void StacksIn(long storageId, List<HeldStack> into)
        {
            // Nothing is added until a successful TryRead has stored the cache.
            if (_cache == null)
                return;

            if (_isDirect)
            {
                // On the direct path, a storage id with no recorded list adds nothing, and the
                // proxy walk is not tried for it.
                if (!_heldByOwner.TryGetValue(storageId, out IntPtr list))
                    return;
                int mark = into.Count;
                if (TryAddStacksDirect(list, into))
                    return;
                // Partial rows were already added; drop them before recounting through the proxies.
                into.RemoveRange(mark, into.Count - mark);
            }

            if (!_cache.TryGetValue(storageId, out Il2CppSystem.Collections.Generic.Dictionary<long, Data_Item>? held) || held == null)
                return;
            var enumerator = held.Values.GetEnumerator();
            while (enumerator.MoveNext())
            {
                Data_Item? stack = enumerator.Current;
                if (stack == null)
                    continue;
                // The owner comes from the stack itself, not from storageId.
                into.Add(new HeldStack(stack.OwnerId, stack.ItemConfigId, stack.ItemCount));
            }
        }

        /// <summary>The catalogue id a loaded instance points at, or 0 if nothing held has it.</summary>
        public int ConfigOfInstance(long itemId)
        {
            // This reads the cache anew instead of using _cache, so the answer does not depend on
            // a recent TryRead.
            Il2CppSystem.Collections.Generic.Dictionary<long, Il2CppSystem.Collections.Generic.Dictionary<long, Data_Item>>? cache = ItemCache();
            if (cache == null)
                return 0;
            Learn(cache);
            if (_isDirect)
            {
                if (TryConfigOfInstanceDirect(cache.Pointer, itemId, out int id))
                    return id;
            }

            // Every owner's dictionary is searched in turn and the first one holding the instance
            // wins. An instance held nowhere gives 0.
            var owners = cache.Values.GetEnumerator();
            while (owners.MoveNext())
            {
                Il2CppSystem.Collections.Generic.Dictionary<long, Data_Item>? held = owners.Current;
                if (held != null && held.TryGetValue(itemId, out Data_Item? stack) && stack != null)
                    return stack.ItemConfigId;
            }
            return 0;
        }

        /// <summary>
        /// The player's own name for a storage place, in the language the game is set
        /// to. The player's bag and the workbench drawer have fixed names in the game's
        /// texts, placed furniture is named from its own entry in the furniture catalogue,
        /// and anything else falls back to the place's number.
        /// </summary>
        public string StorageName(long storageId, bool isChinese)
        {
            // The bag is matched by id first, then the drawer, so neither can be named as
            // furniture.
            if (storageId == _playerId)
                return ConstantText(InventoryTextId) ?? Texts.Inventory.Pick(isChinese);

            if (storageId == WorkbenchDrawerConfig.DrawerOwnerId)
                return ConstantText(WorkbenchDrawerTextId) ?? Texts.WorkbenchDrawer.Pick(isChinese);

            string? furniture = FurnitureName(storageId);
            if (furniture != null)
                return furniture;

            // The id is formatted with the invariant culture, so the fallback text does not change
            // with the thread's culture settings.
            return string.Format(CultureInfo.InvariantCulture, Texts.UnnamedStorage.Pick(isChinese), storageId);
        }

        private void AddStorage(long storageId)
        {
            _storageIds.Add(storageId);
            _homeIds.Add(storageId);
        }

        private void AddFurniture(Il2CppSystem.Collections.Generic.List<Furniture> found, int basketId)
        {
            for (int i = 0; i < found.Count; i++)
            {
                Furniture furniture = found[i];
                // A null entry is skipped. The basket is skipped only when the game reports a
                // positive basket id. Zero or less means nothing is filtered.
                if (furniture == null || (basketId > 0 && furniture.AgentConfigId == basketId))
                    continue;
                AddStorage(furniture.InstanceId);
                // The indexer assignment keeps the last catalogue id if the same instance appears
                // twice.
                _furnitureConfigIds[furniture.InstanceId] = furniture.AgentConfigId;
            }
        }

        /// <summary>
        /// Switches off direct reads and drops the pointers collected so far, then logs. It returns
        /// false so a Try method can return its result straight away.
        /// </summary>
        private bool GiveUp(string what)
        {
            _isDirect = false;
            _heldByOwner.Clear();
            _log($"could not read {what} directly, counting through the game's objects instead (reported once)");
            return false;
        }

        private string? FurnitureName(long storageId)
        {
            ConfigManager? config = GameSingleton.Existing<ConfigManager>();
            // Only furniture recorded in the current read has a catalogue id, so the bag, the
            // drawer and unknown ids give null here.
            if (config == null || !_furnitureConfigIds.TryGetValue(storageId, out int configId))
                return null;
            Il2CppSystem.Collections.Generic.Dictionary<int, Config_Furniture>? dict = config._Config_Furniture_Dict;
            Config_Furniture? furniture = dict != null && dict.TryGetValue(configId, out Config_Furniture? f) ? f : null;
            // The same language rule the item names follow: a key the game has no
            // wording for comes back as the key itself, which is not a name.
            string? name = furniture?.Name;
            // Such a key gives null, so StorageName falls back to the place's number.
            return Translate(config, name);
        }

        private static string? Translate(ConfigManager config, string key)
        {
            if (string.IsNullOrEmpty(key))
                return null;
            // Blank wording counts as none. Wording equal to the key means the game had no text
            // for it.
            string? text = NonEmpty(config.GetLocalTxt(key));
            return text != null && text != key ? text : null;
        }

        private static string? ConstantText(string textId)
        {
            // Blank constant text gives null, so StorageName falls back to this mod's own bag and
            // drawer words.
            return NonEmpty(ConstantTextTools.ToConstantTextOrEmpty(textId));
        }

        private static string? NonEmpty(string? text)
        {
            // Only blank input is turned into null. Text that is not blank is returned untrimmed.
            return string.IsNullOrWhiteSpace(text) ? null : text;
        }

        private Il2CppSystem.Collections.Generic.Dictionary<long, Il2CppSystem.Collections.Generic.Dictionary<long, Data_Item>>? ItemCache()
        {
            ReduxUISystem? system = GameSingleton.Existing<ReduxUISystem>();
            // The Il2Cpp type handle is built on the first call and stored, so later calls reuse
            // it.
            State_Data_Item? state = system?.GetData<State_Data_Item>(_itemStateType ?? (_itemStateType = Il2CppType.Of<State_Data_Item>()));
            return state?.OwnerCache;
        }
    }
}
