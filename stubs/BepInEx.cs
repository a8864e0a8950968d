// Stand-in for the BepInEx 5 mod loader (BepInEx, .Configuration, .Logging, .Bootstrap): plug-in
// attribute and base class, a .cfg file with bound entries, a console logger, and a chainloader
// that adds each plug-in of an assembly to a new GameObject. Also the loader's Harmony build's
// PatchAll(Type), handed on to Lib.Harmony.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        /// <summary>
        /// The .cfg path here is BepInEx/config/&lt;GUID&gt;.cfg under the current working
        /// directory. BepInEx 5 uses its config folder under the game's root, so the two match only
        /// when the process starts in that root.
        /// </summary>
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config", info.GUID + ".cfg"), true);
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);

        private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
        internal abstract object Clamp(object value);
        internal abstract string Describe();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; }
        public T MaxValue { get; }
        /// <summary>
        /// No check that the minimum is below the maximum here. BepInEx's AcceptableValueRange
        /// throws ArgumentException when it is not.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue) { MinValue = minValue; MaxValue = maxValue; }

        internal override object Clamp(object value) =>
            MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;

        internal override string Describe() => $"From {ConfigFile.Write(MinValue)} to {ConfigFile.Write(MaxValue)}";
    }

    public class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null) { Description = description; AcceptableValues = acceptableValues; }
    }

    public abstract class ConfigEntryBase
    {
        public string Section { get; internal set; }
        public string Key { get; internal set; }
        public ConfigDescription Description { get; internal set; }
        internal object DefaultValue;
        internal ConfigFile ConfigFile;
        internal abstract object BoxedValue { get; }
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;
        public T Value
        {
            get => _value;
            set
            {
                _value = Description.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);
                ConfigFile.Save();
            }
        }
        internal override object BoxedValue => _value;
    }

    /// <summary>
    /// A .cfg of [Section] headers and "Key = Value" lines. Binding takes the value the file holds,
    /// else the default; the file is written again with each new entry or value, every entry with
    /// its description and default, and values of keys not bound yet kept.
    /// </summary>
    public class ConfigFile
    {
        public string ConfigFilePath { get; }
        private readonly Dictionary<(string, string), string> fileValues = new Dictionary<(string, string), string>();
        private readonly Dictionary<(string, string), ConfigEntryBase> entries = new Dictionary<(string, string), ConfigEntryBase>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (File.Exists(ConfigFilePath))
            {
                string section = "";
                foreach (string raw in File.ReadAllLines(ConfigFilePath))
                {
                    string line = raw.Trim();
                    if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                    else if (!line.StartsWith("#") && line.Contains('='))
                        fileValues[(section, line.Substring(0, line.IndexOf('=')).Trim())] = line.Substring(line.IndexOf('=') + 1).Trim();
                }
            }
            else if (saveOnInit) Save();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            if (entries.TryGetValue((section, key), out ConfigEntryBase bound)) return (ConfigEntry<T>)bound;
            var entry = new ConfigEntry<T> { Section = section, Key = key, Description = configDescription ?? new ConfigDescription(""), DefaultValue = defaultValue, ConfigFile = this };
            entries[(section, key)] = entry;
            entry.Value = fileValues.TryGetValue((section, key), out string text) ? (T)Read(text, typeof(T)) : defaultValue;
            return entry;
        }

        /// <summary>
        /// Only strings and types that Convert.ChangeType handles are read, so a file value for an
        /// enum entry throws here. BepInEx's TOML converter reads enums by name.
        /// </summary>
        private static object Read(string text, Type type) =>
            type == typeof(string) ? text : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);

        internal static string Write(object value) =>
            value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);

        internal void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            var lines = new List<string>();
            foreach (string section in entries.Keys.Concat(fileValues.Keys).Select(k => k.Item1).Distinct().OrderBy(s => s, StringComparer.Ordinal))
            {
                lines.Add($"[{section}]");
                lines.Add("");
                foreach (ConfigEntryBase e in entries.Values.Where(e => e.Section == section).OrderBy(e => e.Key, StringComparer.Ordinal))
                {
                    // No "# Setting type:" line is written, unlike the .cfg files BepInEx writes.
                    if (!string.IsNullOrEmpty(e.Description.Description)) lines.Add("## " + e.Description.Description);
                    lines.Add("# Default value: " + Write(e.DefaultValue));
                    if (e.Description.AcceptableValues != null) lines.Add("# Acceptable value range: " + e.Description.AcceptableValues.Describe());
                    lines.Add($"{e.Key} = {Write(e.BoxedValue)}");
                    lines.Add("");
                }
                foreach (var orphan in fileValues.Where(v => v.Key.Item1 == section && !entries.ContainsKey(v.Key)))
                {
                    lines.Add($"{orphan.Key.Item2} = {orphan.Value}");
                    lines.Add("");
                }
            }
            File.WriteAllLines(ConfigFilePath, lines);
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        /// <summary>Loads the plug-in DLL and adds each [BepInPlugin] class to a new GameObject, which runs its Awake.</summary>
        public static List<BaseUnityPlugin> LoadPlugins(string assemblyPath)
        {
            var plugins = new List<BaseUnityPlugin>();
            // Each plug-in gets its own GameObject named by its GUID, and dependency attributes
            // are not checked. BepInEx 5 adds all plug-ins to one shared manager object, after
            // resolving dependencies.
            foreach (Type type in Assembly.LoadFrom(assemblyPath).GetTypes().Where(t => t.IsSubclassOf(typeof(BaseUnityPlugin)) && t.GetCustomAttribute<BepInPlugin>() != null))
            {
                var holder = new GameObject(type.GetCustomAttribute<BepInPlugin>().GUID);
                plugins.Add((BaseUnityPlugin)holder.AddComponent(type));
            }
            return plugins;
        }
    }
}

namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        /// <summary>The loader's Harmony patches one class; Lib.Harmony's class processor does the same.</summary>
        public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
    }
}
