/*
 * Stand-in for the engine (UnityEngine): the key codes, Input.GetKey answered from the keys the
 * host holds, MonoBehaviour with the pointer constructor, and the frame loop. Each Frame runs the
 * per-frame callbacks (the toolkit), then Update on every component that was added, as the engine
 * calls it by name.
 */
using System.Reflection;
using Il2CppInterop.Runtime.InteropTypes;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        Mouse0 = 323, Mouse1, Mouse2,
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> Held = new();

        public static bool GetKey(KeyCode key)
        {
            lock (Held) return Held.Contains(key);
        }

        /// <summary>The host presses a key; it stays held until Release.</summary>
        public static void Hold(KeyCode key)
        {
            lock (Held) Held.Add(key);
        }

        public static void Release(KeyCode key)
        {
            lock (Held) Held.Remove(key);
        }
    }

    public class MonoBehaviour : Il2CppObjectBase
    {
        public MonoBehaviour(IntPtr pointer) : base(pointer)
        {
        }
    }

    /// <summary>The engine's frame loop, run by the host.</summary>
    public static class Engine
    {
        private static readonly List<(MonoBehaviour Component, MethodInfo? Update)> Components = new();

        /// <summary>Work the engine does each frame before the components update.</summary>
        public static event Action? EachFrame;

        public static void Add(MonoBehaviour component)
        {
            var update = component.GetType().GetMethod("Update",
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            Components.Add((component, update));
        }

        public static void Frame()
        {
            EachFrame?.Invoke();
            foreach (var (component, update) in Components.ToArray())
            {
                try
                {
                    update?.Invoke(component, null);
                }
                catch (TargetInvocationException ex)
                {
                    Console.Error.WriteLine("[Engine] " + component.GetType().Name + ".Update threw: " + ex.InnerException);
                }
            }
        }
    }
}
