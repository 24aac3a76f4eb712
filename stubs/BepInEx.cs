// Stand-in for the BepInEx mod loader (BepInEx, BepInEx.Logging, BepInEx.Configuration): the plug-in
// attributes, the plug-in base class with its logger and config file, the loader's paths, and a config
// file that reads and writes the loader's text format for real.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        public enum DependencyFlags
        {
            HardDependency = 1,
        }

        /// <summary>
        /// The GUID and flags are dropped in this stub, so nothing checks that a required plug-in
        /// is loaded, unlike BepInEx, which keeps them and skips a plug-in whose hard dependency is
        /// missing.
        /// </summary>
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
        }
    }

    public static class Paths
    {
        /// <summary>BepInEx under the working folder unless the host sets it.</summary>
        public static string BepInExRootPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx");
        public static string ConfigPath => Path.Combine(BepInExRootPath, "config");
    }

    /// <summary>Gets its logger and config file from its BepInPlugin attribute before Awake runs.</summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), true);
        }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        private readonly string _source;

        public ManualLogSource(string sourceName)
        {
            _source = sourceName;
        }

        public void LogInfo(object data) => Write("Info", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error", data);
        public void LogDebug(object data) => Write("Debug", data);

        /// <summary>
        /// Lines go straight to standard output in this stub, unlike BepInEx, which raises a log
        /// event for its console and disk listeners to write.
        /// </summary>
        private void Write(string level, object data) => Console.WriteLine($"[{level}: {_source}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigDefinition
    {
        public string Section { get; }
        public string Key { get; }

        /// <summary>
        /// Keys are not checked here, unlike BepInEx, which throws on a key that holds characters
        /// such as '='.
        /// </summary>
        public ConfigDefinition(string section, string key)
        {
            Section = section;
            Key = key;
        }
    }

    public abstract class ConfigEntryBase
    {
        public ConfigDefinition Definition { get; }
        public string Description { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        protected ConfigEntryBase(ConfigDefinition definition, object defaultValue, string description)
        {
            Definition = definition;
            DefaultValue = defaultValue;
            Description = description;
        }

        public string GetSerializedValue() => Convert.ToString(BoxedValue, CultureInfo.InvariantCulture);

        /// <summary>A value that does not parse leaves the entry as it was.</summary>
        public void SetSerializedValue(string value)
        {
            // A value that fails to parse is dropped silently in this stub, whereas BepInEx logs a
            // warning.
            try
            {
                BoxedValue = Convert.ChangeType(value, DefaultValue.GetType(), CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException or OverflowException)
            {
            }
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        /// <summary>
        /// Setting Value here neither raises SettingChanged nor saves the file, unlike BepInEx,
        /// which does both by default.
        /// </summary>
        public T Value { get; set; }

        internal ConfigEntry(ConfigDefinition definition, T defaultValue, string description)
            : base(definition, defaultValue, description)
        {
            Value = defaultValue;
        }

        public override object BoxedValue
        {
            get => Value;
            set => Value = (T)value;
        }
    }

    /// <summary>
    /// The loader's config file: [Section] headers, "## description" and "# ..." comments, and
    /// "key = value" lines. Values in the file that nothing has bound yet are kept and saved again.
    /// </summary>
    public sealed class ConfigFile
    {
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();
        private readonly List<(string Section, string Key, string Value)> _orphans = new List<(string, string, string)>();

        public string ConfigFilePath { get; }

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath)) Reload();
            else if (saveOnInit) Save();
        }

        /// <summary>Returns the entry, taking its value from the file when the file has one.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var existing = _entries.Find(e => e.Definition.Section == section && e.Definition.Key == key);
            if (existing != null) return (ConfigEntry<T>)existing;
            var entry = new ConfigEntry<T>(new ConfigDefinition(section, key), defaultValue, description);
            int orphan = _orphans.FindIndex(o => o.Section == section && o.Key == key);
            if (orphan >= 0)
            {
                entry.SetSerializedValue(_orphans[orphan].Value);
                _orphans.RemoveAt(orphan);
            }
            _entries.Add(entry);
            Save();
            return entry;
        }

        /// <summary>Reads the file again into the bound entries.</summary>
        public void Reload()
        {
            _orphans.Clear();
            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.StartsWith('[') && line.EndsWith(']'))
                    section = line[1..^1].Trim();
                else if (line.Length > 0 && !line.StartsWith('#') && line.Contains('='))
                {
                    int eq = line.IndexOf('=');
                    string key = line[..eq].Trim(), value = line[(eq + 1)..].Trim();
                    var entry = _entries.Find(e => e.Definition.Section == section && e.Definition.Key == key);
                    if (entry != null) entry.SetSerializedValue(value);
                    else _orphans.Add((section, key, value));
                }
            }
        }

        public void Save()
        {
            var text = new StringBuilder();
            foreach (string section in _entries.Select(e => e.Definition.Section).Concat(_orphans.Select(o => o.Section)).Distinct())
            {
                text.AppendLine($"[{section}]").AppendLine();
                foreach (var e in _entries.Where(e => e.Definition.Section == section))
                {
                    if (!string.IsNullOrEmpty(e.Description)) text.AppendLine("## " + e.Description.Replace("\n", "\n## "));
                    text.AppendLine($"# Setting type: {e.DefaultValue.GetType().Name}");
                    text.AppendLine($"# Default value: {Convert.ToString(e.DefaultValue, CultureInfo.InvariantCulture)}");
                    text.AppendLine($"{e.Definition.Key} = {e.GetSerializedValue()}").AppendLine();
                }
                foreach (var o in _orphans.Where(o => o.Section == section))
                    text.AppendLine($"{o.Key} = {o.Value}").AppendLine();
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, text.ToString());
        }
    }
}
