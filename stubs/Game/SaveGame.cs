/*
 * Stand-in for the game: loading a save and running its frames. Load reads the save's JSON and
 * makes every singleton anew (new objects, so new pointers), as loading another save in the game
 * does; Frame moves the world's clock on by the save's seconds per frame and lowers the player's
 * stats by their falls per game hour. The save's format is in SaveFile below.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle.Logic;
using GameCore.HotUpdate.ReduxUI;

namespace GameCore
{
    using Il2CppSystem.Collections.Generic;

    public static class SaveGame
    {
        private static readonly JsonSerializerOptions Options = new()
        {
            IncludeFields = true,
            PropertyNameCaseInsensitive = true,
            Converters = { new Il2CppCollections() },
        };

        private static SaveFile? _loaded;
        private static BattleLogicWorld? _world;

        internal static SaveFile Loaded => _loaded ?? throw new InvalidOperationException("no save is loaded");

        /// <summary>Loads the save at path, replacing every game singleton with new objects.</summary>
        public static void Load(string path)
        {
            var save = JsonSerializer.Deserialize<SaveFile>(File.ReadAllText(path), Options)
                ?? throw new InvalidDataException(path + " holds no save");
            var world = save.World;

            var config = save.Config;
            config.Shred = save.Shred;
            config.Texts = save.Text;
            config.Languages = save.Languages;

            var role = new LeadingRole { InstanceId = world.Player };
            foreach (var (id, stat) in world.Stats)
            {
                role.Attributes.Values[id] = stat[0];
                role.Attributes.FallPerHour[id] = stat[1];
            }
            var agents = new AgentManager { Role = role, HomeMapId = world.HomeMapId };
            foreach (var (map, placed) in world.Maps)
                agents.Maps[map] = placed.Select(piece => new Furniture { InstanceId = piece[0], AgentConfigId = (int)piece[1] }).ToList();
            var codex = new CodexManager();
            codex.Unlocked[CodexCategory.Food] = new System.Collections.Generic.HashSet<int>(world.CodexFood);

            var items = new State_Data_Item();
            foreach (var (owner, held) in world.Items)
            {
                var stacks = new Dictionary<long, Data_Item>();
                foreach (var (instance, stack) in held)
                    stacks.Add(instance, new Data_Item { InstanceId = instance, OwnerId = owner, ItemConfigId = stack[0], ItemCount = stack[1] });
                items.OwnerCache.Add(owner, stacks);
            }
            var ui = new ReduxUISystem();
            ui.States[typeof(State_Data_Item)] = items;

            _loaded = save;
            _world = new BattleLogicWorld
            {
                _AgentManager = agents,
                _WishManager = new WishManager { currentWish = world.Craving },
                _AidPlatformManager = new AidPlatformManager { Requests = world.Aid.ToList() },
                _CodexManager = codex,
                GameTime = world.Clock,
            };
            ConfigManager.Set(config);
            SettingManager.Set(new SettingManager { LanguageKey = world.Language });
            BattleLogicWorld.Set(_world);
            ReduxUISystem.Set(ui);
        }

        /// <summary>One frame of the loaded game: the clock moves on and the player's stats fall.</summary>
        public static void Frame()
        {
            if (_loaded == null || _world == null) return;
            var seconds = _loaded.World.SecondsPerFrame;
            _world.GameTime += seconds;
            _world._AgentManager?.GetLeadingRole()?.GetAttributeComponent().Fall(seconds / 3600);
        }

        internal static float TalentRatio(string effect) =>
            Loaded.TalentRatios.TryGetValue(effect, out var ratio) ? ratio : 0f;

        /// <summary>Reads a JSON array as the game's List, and an array of config rows as a table keyed by ID.</summary>
        private sealed class Il2CppCollections : JsonConverterFactory
        {
            public override bool CanConvert(System.Type type) => type.IsGenericType
                && (type.GetGenericTypeDefinition() == typeof(List<>) || type.GetGenericTypeDefinition() == typeof(Dictionary<,>));

            public override JsonConverter CreateConverter(System.Type type, JsonSerializerOptions options) =>
                (JsonConverter)Activator.CreateInstance((type.GetGenericTypeDefinition() == typeof(List<>) ? typeof(ListJson<>) : typeof(TableJson<>))
                    .MakeGenericType(type.GetGenericArguments()[^1]))!;
        }

        private sealed class ListJson<T> : JsonConverter<List<T>>
        {
            public override List<T> Read(ref Utf8JsonReader reader, System.Type type, JsonSerializerOptions options) =>
                new(JsonSerializer.Deserialize<T[]>(ref reader, options)!);

            public override void Write(Utf8JsonWriter writer, List<T> value, JsonSerializerOptions options) => throw new NotSupportedException();
        }

        private sealed class TableJson<T> : JsonConverter<Dictionary<int, T>> where T : ConfigRow
        {
            public override Dictionary<int, T> Read(ref Utf8JsonReader reader, System.Type type, JsonSerializerOptions options)
            {
                var table = new Dictionary<int, T>();
                foreach (var row in JsonSerializer.Deserialize<T[]>(ref reader, options)!) table[row.ID] = row;
                return table;
            }

            public override void Write(Utf8JsonWriter writer, Dictionary<int, T> value, JsonSerializerOptions options) => throw new NotSupportedException();
        }
    }

#pragma warning disable CS0649 // the save's fields are set by the JSON reader
    /// <summary>
    /// The save: the config tables as arrays of rows under the game's table names (fields named as
    /// the game names them), the shred table (item id to [yield id, count] pairs), the text table
    /// (key to one text per language, in Languages' order), the brewing rules, the talents' saving
    /// ratios, and the world.
    /// </summary>
    internal sealed class SaveFile
    {
        public ConfigManager Config = null!;
        public System.Collections.Generic.Dictionary<int, int[][]> Shred = new();
        public string[] Languages = System.Array.Empty<string>();
        public System.Collections.Generic.Dictionary<string, string[]> Text = new();
        public BrewingRules Brewing = new();
        public System.Collections.Generic.Dictionary<string, float> TalentRatios = new();
        public WorldSave World = new();
    }

    internal sealed class BrewingRules
    {
        public float TierP1, TierP2, SatietyPerBottle;
    }

    /// <summary>
    /// The world: the language key, the clock and how far a frame moves it (game seconds), the
    /// player's instance id and stats (id to [value, fall per game hour]), the furniture on each
    /// map (map id to [instance id, config id] pairs) and which map is home, the basket's
    /// furniture id, the item cache (owner id to instance id to [config id, count]), the craving,
    /// the open relief requests and the unlocked food codex entries.
    /// </summary>
    internal sealed class WorldSave
    {
        public string Language = "English";
        public double SecondsPerFrame, Clock;
        public long Player;
        public System.Collections.Generic.Dictionary<int, float[]> Stats = new();
        public int HomeMapId, BasketFurnitureId;
        public System.Collections.Generic.Dictionary<int, long[][]> Maps = new();
        public System.Collections.Generic.Dictionary<long, System.Collections.Generic.Dictionary<long, int[]>> Items = new();
        public Wish? Craving;
        public AidRequest[] Aid = System.Array.Empty<AidRequest>();
        public int[] CodexFood = System.Array.Empty<int>();
    }
}
