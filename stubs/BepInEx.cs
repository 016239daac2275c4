/*
 * Stand-in for BepInEx, the plugin loader: the plugin attributes, a plugin's logger and its config
 * file. ConfigFile reads and writes a real .cfg file: a value the user wrote wins over the bound
 * default, and a value that does not parse falls back to the default.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public BepInDependency(string DependencyGUID) { this.DependencyGUID = DependencyGUID; }
        public string DependencyGUID { get; }
    }

    public static class Paths
    {
        /// <summary>BepInEx/config under the game folder; the host that loads plugins sets it.</summary>
        public static string ConfigPath { get; set; } = Path.Combine("BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new Logging.ManualLogSource(info.Name);
            Config = new Configuration.ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), info);
        }

        protected Logging.ManualLogSource Logger { get; }
        public Configuration.ConfigFile Config { get; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        internal ConfigEntry(T defaultValue) { Value = defaultValue; }
        /// <summary>
        /// Only code inside this stub can set the value; in BepInEx the setter is public and raises
        /// SettingChanged.
        /// </summary>
        public T Value { get; internal set; }
    }

    public class ConfigFile
    {
        private readonly string path, header;
        private readonly Dictionary<(string, string), string> stored = new Dictionary<(string, string), string>();
        private readonly List<(string section, string key, Func<string> text, object defaultValue, string description)> bound = new List<(string, string, Func<string>, object, string)>();

        public ConfigFile(string configPath, BepInPlugin owner)
        {
            path = configPath;
            header = $"## Settings file was created by plugin {owner.Name} v{owner.Version}\n## Plugin GUID: {owner.GUID}\n";
            if (!File.Exists(path)) return;
            string section = "";
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (line.Length > 0 && !line.StartsWith("#") && line.IndexOf('=') > 0)
                    stored[(section, line.Substring(0, line.IndexOf('=')).Trim())] = line.Substring(line.IndexOf('=') + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T>(defaultValue);
            bool known = stored.TryGetValue((section, key), out var text);
            if (known)
            {
                try { entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); }
                catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
                {
                    Console.Error.WriteLine($"[Warning:BepInEx] {section}.{key}: '{text}' is not a {typeof(T).Name}; using the default.");
                }
            }
            // Binding the same section and key again adds a second entry and a second saved row
            // here, whereas BepInEx returns the entry it already holds.
            bound.Add((section, key, () => Format(entry.Value), defaultValue, description));
            // The file is written only when the key was absent or its text changed; BepInEx saves
            // on every Bind while SaveOnConfigSet is on.
            if (!known || Format(entry.Value) != text) Save();
            return entry;
        }

        private static string Format(object value) => value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);

        private void Save()
        {
            var w = new StringWriter { NewLine = "\n" };
            w.Write(header);
            var keys = new HashSet<(string, string)>(bound.Select(b => (b.section, b.key)));
            var rows = bound.Select(b => (b.section, b.key, text: b.text(), b.defaultValue, b.description)).ToList();
            rows.AddRange(stored.Where(s => !keys.Contains(s.Key)).Select(s => (section: s.Key.Item1, key: s.Key.Item2, text: s.Value, defaultValue: (object)null, description: (string)null)));
            foreach (var group in rows.GroupBy(e => e.section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                w.WriteLine();
                w.WriteLine($"[{group.Key}]");
                foreach (var e in group)
                {
                    w.WriteLine();
                    if (e.description != null)
                    {
                        w.WriteLine($"## {e.description}");
                        w.WriteLine($"# Setting type: {e.defaultValue.GetType().Name}");
                        w.WriteLine($"# Default value: {Format(e.defaultValue)}");
                    }
                    w.WriteLine($"{e.key} = {e.text}");
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, w.ToString());
        }
    }
}

namespace BepInEx.Logging
{
    /// <summary>Writes the plugin's log to the console's error stream.</summary>
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        public string SourceName { get; }

        public void LogDebug(object data) => Write("Debug  ", data);
        /// <summary>
        /// Warnings and errors also go into the host's error list; the logger in BepInEx has no
        /// such side effect.
        /// </summary>
        public void LogWarning(object data) { Write("Warning", data); StandIn.Host.LogError("warning: " + data); }
        public void LogError(object data) { Write("Error  ", data); StandIn.Host.LogError("error: " + data); }

        private void Write(string level, object data) => Console.Error.WriteLine($"[{level}:{SourceName,10}] {data}");
    }
}

namespace BepInEx.Bootstrap
{
    /// <summary>Placeholder: keeps the namespace the mod imports; plugins are loaded by the host.</summary>
    public static class Chainloader { }
}
