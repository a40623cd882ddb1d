/*
 * Stand-in for the game: its running world (GameCore.HotUpdate.Battle.Logic). The world with its
 * clock and managers, the player and their stats, the home's furniture, the brewing and fuel
 * rules, the current craving, the relief requests and the codex. Every answer comes from the
 * loaded save (SaveGame), and SaveGame.Frame moves the clock and the stats on.
 */
using Il2CppInterop.Runtime.InteropTypes;

namespace GameCore.HotUpdate.Battle.Logic
{
    using Il2CppSystem.Collections.Generic;

    public sealed class BattleLogicWorld : BaseSingleton<BattleLogicWorld>
    {
        public AgentManager? _AgentManager;
        public WishManager? _WishManager;
        public AidPlatformManager? _AidPlatformManager;
        public CodexManager? _CodexManager;

        /// <summary>The world's clock, in game seconds.</summary>
        public double GameTime;
    }

    public sealed class AgentManager : Il2CppObjectBase
    {
        internal LeadingRole? Role;
        internal int HomeMapId;
        /// <summary>Map id to the furniture placed on that map.</summary>
        internal System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<Furniture>> Maps = new();

        public LeadingRole? GetLeadingRole() => Role;

        public int GetHomeMapId() => HomeMapId;

        /// <summary>
        /// The furniture with a bag on the map; an unknown map id throws KeyNotFoundException. The
        /// flags choose among kinds of furniture this stand-in does not tell apart.
        /// </summary>
        public List<Furniture> GetFurnituresWithBag(int mapId, bool includeBuilding, bool includeCarried, bool includeBroken) =>
            new List<Furniture>(Maps[mapId]);
    }

    /// <summary>The player.</summary>
    public sealed class LeadingRole : Il2CppObjectBase
    {
        public long InstanceId;
        internal AttributeComponent Attributes = new();

        public AttributeComponent GetAttributeComponent() => Attributes;
    }

    /// <summary>The player's stats by id (1 satiety, 2 mood, 3 energy, 4 life, 5 health).</summary>
    public sealed class AttributeComponent : Il2CppObjectBase
    {
        internal System.Collections.Generic.Dictionary<int, float> Values = new();
        /// <summary>How much each stat falls per game hour.</summary>
        internal System.Collections.Generic.Dictionary<int, float> FallPerHour = new();

        public float GetValue(int attributeId) => Values.TryGetValue(attributeId, out var value) ? value : 0f;

        internal void Fall(double hours)
        {
            foreach (var (id, perHour) in FallPerHour)
                if (Values.TryGetValue(id, out var value))
                    Values[id] = Math.Max(0f, value - (float)(perHour * hours));
        }
    }

    public sealed class Furniture : Il2CppObjectBase
    {
        public long InstanceId;
        public int AgentConfigId;

        /// <summary>The brew quality scores at which the second and third tiers start.</summary>
        public static void GetEffectiveTierThresholds(out float rest, out float contented)
        {
            var brewing = SaveGame.Loaded.Brewing;
            rest = brewing.TierP1;
            contented = brewing.TierP2;
        }

        public static float GetEffectiveSatietyPerBottle() => SaveGame.Loaded.Brewing.SatietyPerBottle;

        /// <summary>The share of fuel a talent saves, 0 when the player has no such talent.</summary>
        public static float GetTalentEffectRatio(string effect) => SaveGame.TalentRatio(effect);
    }

    public sealed class PowerManager : Il2CppObjectBase
    {
        public static float GetTalentEffectRatio(string effect) => SaveGame.TalentRatio(effect);
    }

    public enum WishType
    {
        /// <summary>Craves one item: the target value is its id.</summary>
        Item = 1,
        /// <summary>Craves any food with a tag: the target values are the tags.</summary>
        FoodTag = 2,
    }

    public sealed class WishManager : Il2CppObjectBase
    {
        public bool IsLocked;
        public Wish? currentWish;
    }

    /// <summary>A craving.</summary>
    public sealed class Wish : Il2CppObjectBase
    {
        public WishType Type;
        public int TargetValue;
        public List<int>? TargetValues;
        public bool IsCompleted, IsExpired;
    }

    public sealed class AidPlatformManager : Il2CppObjectBase
    {
        internal System.Collections.Generic.List<AidRequest> Requests = new();

        /// <summary>The open relief requests that still want something.</summary>
        public List<AidRequest> GetDispatchableRequests() =>
            new List<AidRequest>(Requests.Where(request => request.Demands != null && Enumerable.Range(0, request.Demands.Count)
                .Any(i => request.Demands[i].Paid < request.Demands[i].Need)));

        /// <summary>How well an item meets a demand: 1 for the demanded item, 0 for anything else.</summary>
        public static int DemandMatchTier(int demandItem, int item) => demandItem > 0 && demandItem == item ? 1 : 0;
    }

    /// <summary>A relief request.</summary>
    public sealed class AidRequest : Il2CppObjectBase
    {
        public List<AidRequestDemand>? Demands;
    }

    /// <summary>One demand of a relief request; kind 0 asks for an item.</summary>
    public sealed class AidRequestDemand : Il2CppObjectBase
    {
        public int Kind, ItemId, Need, Paid;
    }

    public enum CodexCategory
    {
        Food = 1,
    }

    public sealed class CodexManager : Il2CppObjectBase
    {
        /// <summary>The unlocked entries of each category, by entry id (an item id for food).</summary>
        internal System.Collections.Generic.Dictionary<CodexCategory, HashSet<int>> Unlocked = new();

        public int GetUnlockedCount(CodexCategory category) =>
            Unlocked.TryGetValue(category, out var entries) ? entries.Count : 0;

        public bool IsEntryUnlocked(CodexCategory category, int entryId) =>
            Unlocked.TryGetValue(category, out var entries) && entries.Contains(entryId);
    }
}
