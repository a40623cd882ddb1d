/*
 * Reads BaseSingleton instances without touching them before they exist. Existing returns the
 * managed instance only when IsCreated<T> allows it. Pointer reads the native _Instance static
 * field directly and falls back to the managed instance only when that field cannot be resolved.
 */
using Il2CppInterop.Runtime;
using GameCore.HotUpdate;

namespace InfoPack.Adapters;

internal static partial class GameSingleton
{
    public static T? Existing<T>() where T : BaseSingleton<T>, new() =>
        IsCreated<T>() ? BaseSingleton<T>.Instance : null;

    /// <summary>Whether the singleton's instance exists, found without creating it.</summary>
    public static bool IsCreated<T>() where T : BaseSingleton<T>, new() => Pointer<T>() != IntPtr.Zero;

    public static unsafe IntPtr Pointer<T>() where T : BaseSingleton<T>, new()
    {
        var field = InstanceField<T>.Field;

        if (field == IntPtr.Zero)
            return BaseSingleton<T>.IsInstanceCreated ? BaseSingleton<T>.Instance.Pointer : IntPtr.Zero;

        IntPtr instance;
        // Copies the field's current value into instance, so the result is IntPtr.Zero when
        // nothing has been stored yet.
        IL2CPP.il2cpp_field_static_get_value(field, &instance);
        return instance;
    }

    /// <summary>Resolves the private `_Instance` static field of the singleton.</summary>
    private static class InstanceField<T> where T : BaseSingleton<T>, new()
    {
        public static readonly IntPtr Field;

        /// <summary>
        /// Runs once per T on first use. A failed lookup caches IntPtr.Zero, which sends Pointer to
        /// its fallback.
        /// </summary>
        static InstanceField()
        {
            try
            {
                Field = IL2CPP.GetIl2CppField(Il2CppClassPointerStore<BaseSingleton<T>>.NativeClassPtr, "_Instance");
            }
            catch (Exception)
            {
                Field = IntPtr.Zero;
            }
        }
    }
}
