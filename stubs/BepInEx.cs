// Plain stand-in for the mod loader (BepInEx): plug-in attributes and base class, the list of
// plug-ins, config files and logging. The host (example/) does the loading.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// The version argument is dropped in this stub and there is no Version property, unlike
        /// BepInEx, which parses the version and exposes it on the attribute.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }

        public string GUID { get; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags
        {
            SoftDependency = 2
        }

        /// <summary>
        /// Both arguments are ignored here and no dependency is checked, unlike BepInEx, which
        /// keeps the GUID and flags and uses them when ordering plug-ins.
        /// </summary>
        public BepInDependency(string DependencyGUID, DependencyFlags Flags)
        {
        }
    }

    public class PluginInfo
    {
        public string Location { get; set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        // All from the plug-in's own attribute; the loader lists its PluginInfo before creating it.
        protected BaseUnityPlugin()
        {
            var metadata = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", metadata.GUID + ".cfg"));
            Info = Chainloader.PluginInfos[metadata.GUID];
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
        public PluginInfo Info { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string path;
        // Values found in the file, by "Section.Key".
        private readonly Dictionary<string, string> saved = new Dictionary<string, string>();
        private readonly StringBuilder text = new StringBuilder();
        private string lastSection;

        public ConfigFile(string path)
        {
            this.path = path;
            string section = "";
            foreach (var raw in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                var line = raw.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("["))
                {
                    section = line.Trim('[', ']');
                }
                else if (equals > 0 && !line.StartsWith("#"))
                {
                    saved[section + "." + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                }
            }
        }

        // Written anew with every bound setting, so a user finds them all after the first start.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            T value = saved.TryGetValue(section + "." + key, out var found)
                ? (T)Convert.ChangeType(found, typeof(T), CultureInfo.InvariantCulture)
                : defaultValue;
            if (section != lastSection)
            {
                text.AppendLine($"[{section}]");
                lastSection = section;
            }
            text.AppendLine().AppendLine("# " + description).AppendLine($"{key} = {value}");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text.ToString());
            return new ConfigEntry<T>(key, value);
        }
    }

    public class ConfigEntry<T>
    {
        internal ConfigEntry(string key, T value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; }
        /// <summary>
        /// Read-only in this stub, unlike BepInEx, where Value can be set and the new value goes
        /// back to the config file.
        /// </summary>
        public T Value { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string sourceName;

        public ManualLogSource(string sourceName)
        {
            this.sourceName = sourceName;
        }

        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);
        public void LogDebug(object data) => Log("Debug", data);

        private void Log(string level, object data) => Console.WriteLine($"[{level}:{sourceName}] {data}");
    }
}
