/*
 * Stand-in for the optional settings toolkit plug-in: LiveSettings.Watch runs a settings callback
 * at once and again on the frame thread after any watched entry changes, including when the
 * entries' .cfg file is saved on disk (it sees the new write time and reloads the file).
 */
using BepInEx.Configuration;
using BepInEx.Logging;

namespace ExiledToolkit
{
    public static class LiveSettings
    {
        private static readonly ManualLogSource Log = Logger.CreateLogSource("Toolkit");

        public static void Watch(Action apply, params ConfigEntryBase[] entries)
        {
            apply();
            // Each file's write time as last seen, saved or reloaded.
            var seen = entries.Select(e => e.ConfigFile).Distinct()
                .ToDictionary(f => f, f => File.GetLastWriteTimeUtc(f.ConfigFilePath));
            var due = false;
            foreach (var file in seen.Keys)
                file.SettingChanged += (_, args) =>
                {
                    if (!entries.Contains(args.ChangedSetting)) return;
                    due = true;
                    lock (seen) seen[file] = File.GetLastWriteTimeUtc(file.ConfigFilePath); // its own save
                };
            UnityEngine.Engine.EachFrame += () =>
            {
                foreach (var file in seen.Keys.ToArray())
                {
                    var written = File.GetLastWriteTimeUtc(file.ConfigFilePath);
                    lock (seen) if (written == seen[file]) continue;
                    try
                    {
                        file.Reload();
                    }
                    catch (IOException)
                    {
                        continue; // being written: try again next frame
                    }
                    lock (seen) seen[file] = written;
                }
                if (!due) return;
                due = false;
                try
                {
                    apply();
                }
                catch (Exception ex)
                {
                    Log.LogError("applying settings failed: " + ex);
                }
            };
        }
    }
}
