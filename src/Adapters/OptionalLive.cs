/*
 * Runs a settings callback in one of two ways. With the optional toolkit plugin present, it runs
 * each time the watched entries change. When that plugin is absent or lacks the needed call, it
 * runs once right away. Callers use only Watch, and a plugin too old to load the call is logged
 * and treated as absent.
 */
using System;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;

namespace InfoPack.Adapters
{
    // Exiled's Toolkit changes a setting the moment its config file is saved. Without it a saved
    // change waits for the next start, and these settings are read once there. The toolkit is read
    // only when it is installed, because referencing it is what fails without it.
    internal static class OptionalLive
    {
        /// <summary>
        /// Compared with the keys of the chainloader's loaded plugins.
        /// </summary>
        public const string ToolkitGuid = "com.dev.survivallog.exiledtoolkit";
        public const string MissingNote = "Exiled's Toolkit is not installed, so settings are read once at start."
            + " Install Toolkit 0.4.0 or newer to change settings in game without a restart.";

        /// <summary>
        /// Made on first use, so a log source exists only once something goes wrong.
        /// </summary>
        private static readonly Lazy<ManualLogSource> Log = new Lazy<ManualLogSource>(() =>
            Logger.CreateLogSource(typeof(OptionalLive).Assembly.GetName().Name ?? "Settings"));

        public static bool IsToolkitInstalled => IL2CPPChainloader.Instance.Plugins.ContainsKey(ToolkitGuid);

        /// <summary>
        /// Reads entry.Value when apply runs, so it always gets the current value.
        /// </summary>
        public static void Watch<T>(ConfigEntry<T> entry, Action<T> apply) =>
            Watch(() => apply(entry.Value), entry);

        public static void Watch(Action apply, params ConfigEntryBase[] entries)
        {
            if (IsToolkitInstalled && TryWatchWithToolkit(apply, entries)) return;
            ApplyOnce(apply);
        }

        // Kept in a method of its own, because referencing the toolkit must not happen until the
        // toolkit is known to be present.
        private static bool TryWatchWithToolkit(Action apply, ConfigEntryBase[] entries)
        {
            try
            {
                WatchWithToolkit(apply, entries);
                return true;
            }
            catch (Exception ex) when (ex is TypeLoadException or MissingMethodException
                or System.IO.FileNotFoundException or System.IO.FileLoadException)
            {
                // Only the load failures caught above are treated as a plugin too old; any other
                // exception passes to the caller.
                Log.Value.LogWarning("Exiled's Toolkit is older than 0.4.0, so settings are read once at start: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Without inlining, the plugin type is resolved when this method is compiled, which
        /// happens inside the try in TryWatchWithToolkit.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void WatchWithToolkit(Action apply, ConfigEntryBase[] entries)
        {
            ExiledToolkit.LiveSettings.Watch(apply, entries);
        }

        private static void ApplyOnce(Action apply)
        {
            try
            {
                apply();
            }
            catch (Exception ex)
            {
                // The failure is logged and swallowed so the caller goes on.
                Log.Value.LogError("could not apply a setting: " + ex);
            }
        }
    }
}
