/*
 * Stand-in for the mod loader's settings (BepInEx.Configuration): a .cfg file of "[Section]"
 * headers, "Key = value" lines and "#" comments. Bind takes the value the file holds (or the
 * default) and rewrites the file with every bound entry; keys in the file that are not bound yet
 * are kept. Setting an entry's Value raises its change and the file's, and saves the file; Reload
 * rereads the file and sets each entry whose value differs. Values are bool, string or an enum.
 */
namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        private readonly List<ConfigEntryBase> _entries = new();
        /// <summary>The values the file held when last read, bound or not.</summary>
        private Dictionary<ConfigDefinition, string> _read = new();
        private bool _reloading;

        /// <summary>
        /// This constructor reads nothing, and the file is first read in Bind; BepInEx's
        /// constructor reloads a file that already exists, or saves a new one when asked to.
        /// </summary>
        public ConfigFile(string configPath) => ConfigFilePath = configPath;

        public string ConfigFilePath { get; }

        public event EventHandler<SettingChangedEventArgs>? SettingChanged;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription? configDescription = null)
        {
            var definition = new ConfigDefinition(section, key);
            // A key already bound with another type gives a second entry in this stub, where
            // BepInEx throws an ArgumentException.
            if (_entries.Find(e => e.Definition == definition) is ConfigEntry<T> bound) return bound;
            var entry = new ConfigEntry<T>(this, definition, defaultValue, configDescription);
            _read = Read();
            if (_read.TryGetValue(definition, out var text) && ConfigEntryBase.Parse(typeof(T), text) is T value)
                entry.Value = value; // not listed yet, so this raises nothing
            _entries.Add(entry);
            Save();
            return entry;
        }

        public void Reload()
        {
            _read = Read();
            _reloading = true;
            try
            {
                foreach (var entry in _entries.ToArray())
                    if (_read.TryGetValue(entry.Definition, out var text))
                        entry.SetSerializedValue(text);
            }
            finally
            {
                _reloading = false;
            }
        }

        public void Save()
        {
            var lines = new List<string>();
            var blocks = _entries.Select(e => (e.Definition, Lines: e.Lines()))
                .Concat(_read.Where(p => !_entries.Any(e => e.Definition == p.Key))
                    .Select(p => (Definition: p.Key, Lines: (IEnumerable<string>)new[] { p.Key.Key + " = " + p.Value })));
            foreach (var section in blocks.GroupBy(b => b.Definition.Section))
            {
                lines.Add("[" + section.Key + "]");
                foreach (var block in section)
                {
                    lines.Add("");
                    lines.AddRange(block.Lines);
                }
                lines.Add("");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath))!);
            File.WriteAllLines(ConfigFilePath, lines);
        }

        internal void OnSettingChanged(ConfigEntryBase entry)
        {
            if (!_entries.Contains(entry)) return;
            if (!_reloading) Save();
            SettingChanged?.Invoke(this, new SettingChangedEventArgs(entry));
        }

        private Dictionary<ConfigDefinition, string> Read()
        {
            var values = new Dictionary<ConfigDefinition, string>();
            if (!File.Exists(ConfigFilePath)) return values;
            var section = "";
            foreach (var raw in File.ReadAllLines(ConfigFilePath))
            {
                var line = raw.Trim();
                if (line.StartsWith('[') && line.EndsWith(']'))
                    section = line[1..^1].Trim();
                else if (!line.StartsWith('#') && line.IndexOf('=') is var eq and > 0)
                    values[new ConfigDefinition(section, line[..eq].Trim())] = line[(eq + 1)..].Trim();
            }
            return values;
        }
    }

    public sealed record ConfigDefinition(string Section, string Key);

    public sealed class SettingChangedEventArgs : EventArgs
    {
        public SettingChangedEventArgs(ConfigEntryBase changedSetting) => ChangedSetting = changedSetting;

        public ConfigEntryBase ChangedSetting { get; }
    }

    public sealed class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase? acceptableValues = null, params object[] tags)
        {
            Description = description;
            AcceptableValues = acceptableValues;
            Tags = tags;
        }

        public string Description { get; }
        public AcceptableValueBase? AcceptableValues { get; }
        public object[] Tags { get; }
    }

    public abstract class AcceptableValueBase
    {
        /// <summary>The comment line the file shows above the value.</summary>
        public abstract string ToDescriptionString();
    }

    public sealed class AcceptableValueList<T> : AcceptableValueBase
    {
        public AcceptableValueList(params T[] acceptableValues) => AcceptableValues = acceptableValues;

        public T[] AcceptableValues { get; }

        public override string ToDescriptionString() => "# Acceptable values: " + string.Join(", ", AcceptableValues);
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile file, ConfigDefinition definition, Type settingType, object defaultValue,
            ConfigDescription? description)
        {
            ConfigFile = file;
            Definition = definition;
            SettingType = settingType;
            DefaultValue = defaultValue;
            Description = description ?? new ConfigDescription("");
        }

        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        public string GetSerializedValue() => Write(BoxedValue);

        /// <summary>Sets the value the text stands for; text that does not parse changes nothing.</summary>
        public void SetSerializedValue(string text)
        {
            if (Parse(SettingType, text) is { } value) BoxedValue = value;
        }

        internal static object? Parse(Type type, string text)
        {
            // This stub parses only string, bool and enum values, and every other type gives null,
            // so its value in the file is ignored; BepInEx also converts numbers and other types.
            if (type == typeof(string)) return text;
            if (type == typeof(bool)) return bool.TryParse(text, out var b) ? b : null;
            return type.IsEnum && Enum.TryParse(type, text, true, out var e) ? e : null;
        }

        private static string Write(object value) => value is bool b ? (b ? "true" : "false") : value.ToString() ?? "";

        /// <summary>The entry as the file shows it: its description, type, default, choices, then the value.</summary>
        internal IEnumerable<string> Lines()
        {
            if (Description.Description != "")
                foreach (var line in Description.Description.Split('\n'))
                    yield return "## " + line;
            yield return "# Setting type: " + SettingType.Name;
            yield return "# Default value: " + Write(DefaultValue);
            if (Description.AcceptableValues != null) yield return Description.AcceptableValues.ToDescriptionString();
            yield return Definition.Key + " = " + GetSerializedValue();
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription? description)
            : base(file, definition, typeof(T), defaultValue!, description) => _value = defaultValue;

        public event EventHandler? SettingChanged;

        /// <summary>Setting a different value raises the change and saves the file.</summary>
        public T Value
        {
            get => _value;
            set
            {
                // Acceptable values are never checked in this stub, while BepInEx clamps the value
                // to them before comparing.
                if (EqualityComparer<T>.Default.Equals(_value, value)) return;
                _value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                ConfigFile.OnSettingChanged(this);
            }
        }

        public override object BoxedValue
        {
            get => _value!;
            set => Value = (T)value;
        }
    }
}
