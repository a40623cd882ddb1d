/*
 * Stand-in for the IL2CPP interop layer (Il2CppInterop.Runtime): the managed wrapper base whose
 * Pointer tells objects apart, and the runtime look-ups the adapters make. There is no native
 * runtime here, so every field and class look-up finds nothing (zero), which sends the adapters
 * down their managed paths.
 */
namespace Il2CppInterop.Runtime.InteropTypes
{
    /// <summary>A managed wrapper around a native object; each object gets its own pointer.</summary>
    public abstract class Il2CppObjectBase
    {
        private static long _lastPointer = 0x10000;

        protected Il2CppObjectBase() : this(NewPointer())
        {
        }

        protected Il2CppObjectBase(IntPtr pointer)
        {
            Pointer = pointer;
        }

        public IntPtr Pointer { get; }

        /// <summary>A pointer no other object has, as the runtime gives each new object.</summary>
        public static IntPtr NewPointer() => new IntPtr(Interlocked.Add(ref _lastPointer, 0x10));
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    /// <summary>A native array; the adapters import its namespace and use nothing of it.</summary>
    public abstract class Il2CppArrayBase<T>
    {
    }
}

namespace Il2CppInterop.Runtime
{
    /// <summary>The native runtime's look-ups. No native class has fields here, so each finds nothing.</summary>
    public static unsafe class IL2CPP
    {
        public static IntPtr GetIl2CppField(IntPtr klass, string fieldName) => IntPtr.Zero;

        public static IntPtr il2cpp_object_get_class(IntPtr obj) => IntPtr.Zero;

        public static uint il2cpp_field_get_offset(IntPtr field) => 0;

        public static int il2cpp_array_element_size(IntPtr arrayClass) => 0;

        public static IntPtr il2cpp_class_get_element_class(IntPtr klass) => IntPtr.Zero;

        /// <summary>Copies a static field's value out; a field that does not exist holds zero.</summary>
        public static void il2cpp_field_static_get_value(IntPtr field, void* value) => *(IntPtr*)value = IntPtr.Zero;
    }

    /// <summary>The native class of a managed wrapper type: none here.</summary>
    public static class Il2CppClassPointerStore<T>
    {
        public static IntPtr NativeClassPtr = IntPtr.Zero;
    }

    public static class Il2CppType
    {
        public static Il2CppSystem.Type Of<T>() => new Il2CppSystem.Type(typeof(T));
    }
}

namespace Il2CppSystem
{
    /// <summary>A native type handle, standing for the managed type it was made from.</summary>
    public sealed class Type : Il2CppInterop.Runtime.InteropTypes.Il2CppObjectBase
    {
        public Type(System.Type managed)
        {
            Managed = managed;
        }

        public System.Type Managed { get; }
    }
}
