/*
 * Stand-in for the game: its UI state (GameCore.HotUpdate.ReduxUI). The UI system hands out the
 * web UI's view (the one the host gave it) and its data states, among them the item cache; the
 * backpack reducer tells whether an item is what the player craves.
 */
using Il2CppInterop.Runtime.InteropTypes;
using Vuplex.WebView;

namespace GameCore.HotUpdate.ReduxUI
{
    using Il2CppSystem.Collections.Generic;

    public sealed class ReduxUISystem : BaseSingleton<ReduxUISystem>
    {
        /// <summary>The web view the host runs the game page in; kept across loads.</summary>
        public static IWebView? HostWebView;

        private readonly WebUILayer _layer = new();
        internal readonly System.Collections.Generic.Dictionary<System.Type, object> States = new();

        public WebUILayer GetWebUILayer() => _layer;

        /// <summary>The UI state of the given type, or null when the UI holds none.</summary>
        public T GetData<T>(Il2CppSystem.Type type) => States.TryGetValue(type.Managed, out var state) ? (T)state : default!;
    }

    public sealed class WebUILayer : Il2CppObjectBase
    {
        public CanvasWebViewPrefab canvasWebViewPrefab = new();
    }

    public sealed class CanvasWebViewPrefab : Il2CppObjectBase
    {
        public IWebView? WebView => ReduxUISystem.HostWebView;
    }

    /// <summary>The item cache: owner id to item instance id to the stack.</summary>
    public sealed class State_Data_Item : Il2CppObjectBase
    {
        public Dictionary<long, Dictionary<long, Data_Item>> OwnerCache = new();
    }

    public static class Reducer_Web_BackpackUI
    {
        /// <summary>Whether the item is what a craving of this type and target asks for.</summary>
        public static bool IsWishTargetItem(Config_Item item, int id, int type, int targetValue, List<int>? targetValues)
        {
            bool IsTarget(int value)
            {
                if (value <= 0) return false;
                if (value == targetValue) return true;
                for (var i = 0; targetValues != null && i < targetValues.Count; i++)
                    if (targetValues[i] == value) return true;
                return false;
            }

            return type switch
            {
                (int)Battle.Logic.WishType.Item => IsTarget(id),
                (int)Battle.Logic.WishType.FoodTag => item.Category == 1
                    && (IsTarget(item.FoodTag1) || IsTarget(item.FoodTag2) || IsTarget(item.FoodTag3)),
                _ => false,
            };
        }
    }
}
