/*
 * Reads the current craving, the open relief demands and food codex progress from a running
 * BattleLogicWorld, and turns each into an item result for the tooltips. Each read path keeps the
 * game values it last saw. It returns its previous result while those values, and the caller's
 * item id list compared by reference, are unchanged. A counter is bumped only when a returned
 * result changes. Version adds the untried-food helper's counter to it, so one number tells a
 * caller when to rebuild.
 */
using System;
using System.Collections.Generic;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle.Logic;
using GameCore.HotUpdate.ReduxUI;
using InfoPack.Core;

namespace InfoPack.Adapters
{
    // Tooltip state that can be read from the running world, without touching the UI.
    //
    // If a read fails the caller keeps no result, so its tooltip lines show nothing; nothing throws
    // into the game.
    internal sealed class LiveReader
    {
        public static readonly int[] HudStats = { 1, 2, 3, 5 };
        /// <summary>
        /// Shared empty result handed out when there is no craving, no codex or a read failed.
        /// </summary>
        private static readonly IReadOnlyCollection<int> NoItems = Array.Empty<int>();
        /// <summary>
        /// Also the starting value of _aidNeeds, so ClearAid sees a count of zero and does not bump
        /// the version.
        /// </summary>
        private static readonly IReadOnlyDictionary<int, int> NoNeeds = new SortedDictionary<int, int>();
        /// <summary>
        /// Any positive match tier counts as the item meeting the demand; zero or below does not.
        /// </summary>
        private static readonly Func<int, int, bool> AidMatches = (demandItem, item) => AidPlatformManager.DemandMatchTier(demandItem, item) > 0;
        private readonly Action<string> _log;
        /// <summary>
        /// Holds the path names given to Report: craving, relief requests and food codex.
        /// </summary>
        private readonly HashSet<string> _reportedFailures = new HashSet<string>();
        private long _version;
        // craving
        private bool _isWishKnown;
        private bool _hasWish;
        private int _wishType;
        private int _wishTarget;
        /// <summary>
        /// Target values at the last match, compared by value with _readTargets, the scratch copy
        /// that is refilled on each call.
        /// </summary>
        private readonly List<int> _wishTargets = new List<int>();
        /// <summary>
        /// Compared by reference, so a new list with the same ids still forces a fresh match.
        /// </summary>
        private IReadOnlyList<int> _wishItemIds;
        private readonly List<int> _readTargets = new List<int>();
        /// <summary>
        /// Returned to callers as is, and cleared and refilled in place, so a held reference sees
        /// later changes.
        /// </summary>
        private readonly SortedSet<int> _wishItems = new SortedSet<int>();
        // relief requests
        private bool _isAidKnown;
        /// <summary>
        /// After a recompute these two swap: the fresh read becomes the cache and the old cache
        /// becomes the next read buffer.
        /// </summary>
        private List<AidDemand> _demands = new List<AidDemand>();
        private List<AidDemand> _readDemands = new List<AidDemand>();
        private IReadOnlyList<int> _aidItemIds;
        private IReadOnlyDictionary<int, int> _aidNeeds = NoNeeds;
        // food left unrecorded in the codex
        private readonly UntriedFoods _untried = new UntriedFoods();
        /// <summary>
        /// Reads _codex, which is set only while Untried runs.
        /// </summary>
        private readonly Func<int, bool> _isEaten;
        private CodexManager _codex;
        /// <summary>
        /// Whether the last Untried found a codex manager; a change either way bumps the version.
        /// </summary>
        private bool _hasCodex;
        // attributes
        private nint _role;
        private AttributeComponent _attributes;

        public LiveReader(Action<string> log)
        {
            _log = log;
            _isEaten = entryId => _codex.IsEntryUnlocked(CodexCategory.Food, entryId);
        }

        // Changes each time any value above does.
        public long Version => _version + _untried.Version;

        /// <summary>
        /// A missing or locked manager, and a craving that is absent, completed or expired, all
        /// count as no craving.
        /// </summary>
        public IReadOnlyCollection<int> WishItems(BattleLogicWorld world, IReadOnlyList<int> itemIds)
        {
            try
            {
                var manager = world._WishManager;
                var wish = manager != null && !manager.IsLocked ? manager.currentWish : null;
                if (wish == null || wish.IsCompleted || wish.IsExpired)
                {
                    if (_isWishKnown && !_hasWish) return NoItems;
                    ClearWish();
                    _isWishKnown = true;
                    return NoItems;
                }
                var type = (int)wish.Type;
                var targetValue = wish.TargetValue;
                var targetValues = wish.TargetValues;
                // Target values are copied out of the native list into a reused managed list, so
                // they can be compared with the cached copy and stored.
                _readTargets.Clear();
                for (var i = 0; targetValues != null && i < targetValues.Count; i++) _readTargets.Add(targetValues[i]);
                // Reuse the cached set only when the type, the target value, every target value in
                // order and the same itemIds instance all match.
                if (_isWishKnown && _hasWish && type == _wishType && targetValue == _wishTarget
                    && ReferenceEquals(itemIds, _wishItemIds) && Same(_readTargets, _wishTargets)) return _wishItems;
                // MatchWish only adds, and ClearWish empties _wishTargets, so clearing first
                // leaves exactly the new values.
                ClearWish();
                MatchWish(type, targetValue, targetValues, itemIds);
                _hasWish = true;
                _wishType = type;
                _wishTarget = targetValue;
                _wishTargets.AddRange(_readTargets);
                _wishItemIds = itemIds;
                _isWishKnown = true;
                return _wishItems;
            }
            catch (Exception ex)
            {
                Report("craving", ex);
                // Leaves the path not known, so the next call reads from scratch.
                ClearWish();
                return NoItems;
            }
        }

        /// <summary>
        /// Demands are read from the game on every call; only the Wanted.AidNeeds computation is
        /// skipped when they and itemIds are unchanged.
        /// </summary>
        public IReadOnlyDictionary<int, int> AidNeeds(BattleLogicWorld world, IReadOnlyList<int> itemIds)
        {
            try
            {
                ReadDemands(world._AidPlatformManager, _readDemands);
                // Demands compare in order, so the same demands listed differently count as a
                // change.
                if (_isAidKnown && ReferenceEquals(itemIds, _aidItemIds) && Same(_readDemands, _demands)) return _aidNeeds;
                var next = Wanted.AidNeeds(_readDemands, itemIds, AidMatches);
                var read = _readDemands;
                _readDemands = _demands;
                _demands = read;
                _aidItemIds = itemIds;
                _isAidKnown = true;
                // A recompute that gives the same map leaves Version alone, though the new
                // instance is the one returned and cached.
                if (!Same(next, _aidNeeds)) _version++;
                return _aidNeeds = next;
            }
            catch (Exception ex)
            {
                Report("relief requests", ex);
                ClearAid();
                return NoNeeds;
            }
        }

        // Unique item ids this save has never recorded in the food codex, an empty list when it is
        // served while the answer is not known, so the caller keeps none and shows nothing.
        public IReadOnlyCollection<int> Untried(BattleLogicWorld world, IReadOnlyList<int> foodCodexItems)
        {
            try
            {
                var codex = world._CodexManager;
                // Called before the null test, so a codex that appears or vanishes changes Version
                // even though nothing is returned.
                HasCodex(codex != null);
                if (codex == null) return NoItems;
                // Set just before Check so that _isEaten can reach the codex; the finally block
                // clears it again on every path.
                _codex = codex;
                _untried.Check(foodCodexItems, codex.GetUnlockedCount(CodexCategory.Food), _isEaten);
                return _untried.Items;
            }
            catch (Exception ex)
            {
                Report("food codex", ex);
                _untried.Reset();
                HasCodex(false);
                return NoItems;
            }
            finally
            {
                _codex = null;
            }
        }

        /// <summary>
        /// Fills into with the player's current value of each HUD stat and returns the world's game
        /// clock in whole game seconds; null when there is no player or no attributes, or the read
        /// failed. The attributes are looked up again only when the player's object changes.
        /// </summary>
        public int? Stats(BattleLogicWorld world, Dictionary<int, float> into)
        {
            try
            {
                into.Clear();
                var role = world._AgentManager?.GetLeadingRole();
                if (role == null) return null;
                if (role.Pointer != _role || _attributes == null)
                {
                    _role = role.Pointer;
                    _attributes = role.GetAttributeComponent();
                }
                if (_attributes == null) return null;
                foreach (var stat in HudStats) into[stat] = _attributes.GetValue(stat);
                return (int)world.GameTime;
            }
            catch (Exception ex)
            {
                Report("player's stats", ex);
                _role = nint.Zero;
                _attributes = null;
                return null;
            }
        }

        // Every value goes back to nothing.
        public void Reset()
        {
            ClearWish();
            ClearAid();
            _untried.Reset();
            _hasCodex = false;
            _role = nint.Zero;
            _attributes = null;
            // Makes Version change even when no clear above found anything to report.
            _version++;
        }

        private void HasCodex(bool hasCodex)
        {
            if (hasCodex == _hasCodex) return;
            _hasCodex = hasCodex;
            _version++;
        }

        private void ClearWish()
        {
            // Bumps only when a caller could have seen items.
            if (_wishItems.Count > 0) _version++;
            _isWishKnown = false;
            _hasWish = false;
            _wishTargets.Clear();
            _wishItemIds = null;
            _wishItems.Clear();
        }

        private void ClearAid()
        {
            if (_aidNeeds.Count > 0) _version++;
            _isAidKnown = false;
            _demands.Clear();
            _aidItemIds = null;
            _aidNeeds = NoNeeds;
        }

        private void MatchWish(int type, int targetValue, Il2CppSystem.Collections.Generic.List<int> targetValues,
            IReadOnlyList<int> itemIds)
        {
            // With no item config nothing matches, yet WishItems still records the craving as
            // known. The empty answer therefore stays until the craving or the item list changes.
            var config = GameSingleton.Existing<ConfigManager>()?._Config_Item_Dict;
            if (config != null)
                for (var i = 0; i < itemIds.Count; i++)
                {
                    var id = itemIds[i];
                    // Ids absent from the config, or with a null entry, are skipped.
                    if (config.TryGetValue(id, out var item) && item != null
                        && Reducer_Web_BackpackUI.IsWishTargetItem(item, id, type, targetValue, targetValues))
                        _wishItems.Add(id);
                }
            if (_wishItems.Count > 0) _version++;
        }

        /// <summary>
        /// Flattens the demands of every dispatchable request, in order; a null platform, request
        /// or demand adds nothing.
        /// </summary>
        private static void ReadDemands(AidPlatformManager platform, List<AidDemand> into)
        {
            into.Clear();
            var requests = platform?.GetDispatchableRequests();
            for (var i = 0; requests != null && i < requests.Count; i++)
            {
                var demands = requests[i]?.Demands;
                for (var j = 0; demands != null && j < demands.Count; j++)
                {
                    var demand = demands[j];
                    // Each demand is copied into an AidDemand value so that cached lists can be
                    // compared with Equals.
                    if (demand != null)
                        into.Add(new AidDemand(demand.Kind, demand.ItemId, demand.Need, demand.Paid));
                }
            }
        }

        /// <summary>
        /// Positional: [a, b] and [b, a] differ, so reordered demands trigger a recompute.
        /// </summary>
        private static bool Same<T>(List<T> a, List<T> b) where T : IEquatable<T>
        {
            if (a.Count != b.Count) return false;
            for (var i = 0; i < a.Count; i++) if (!a[i].Equals(b[i])) return false;
            return true;
        }

        /// <summary>
        /// Order-free: the counts must be equal and every key of a must be found in b with the same
        /// value.
        /// </summary>
        private static bool Same(IReadOnlyDictionary<int, int> a, IReadOnlyDictionary<int, int> b)
        {
            if (a.Count != b.Count) return false;
            foreach (var pair in a) if (!b.TryGetValue(pair.Key, out var value) || value != pair.Value) return false;
            return true;
        }

        // Each read path that fails is reported once to the log, no more often.
        private void Report(string what, Exception ex)
        {
            // HashSet.Add returns false for a path that was already reported.
            if (!_reportedFailures.Add(what)) return;
            _log($"could not read the {what}, its tooltip lines show nothing (reported once): {ex}");
        }

    }
}
