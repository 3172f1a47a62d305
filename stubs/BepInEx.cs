// Stand-in for the BepInEx plug-in loader (BepInEx 5), which can't be had here: the plug-in base
// class and attributes, the config file, log sources, the chainloader's plug-in list and the input
// wrapper, with only the members the plug-in and its host call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;
using UnityEngine.InputSystem;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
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
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }
    }

    public class PluginInfo { }

    /// <summary>Logger and Config are made from the BepInPlugin attribute, as the loader does.</summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"), true);
        }
    }

    public interface IInputSystem
    {
        bool GetKey(KeyCode key);
        bool GetKeyDown(KeyCode key);
    }

    /// <summary>Answers from the Input System's keyboard, as BepInEx does when the game uses it.</summary>
    public static class UnityInput
    {
        public static IInputSystem Current { get; } = new KeyboardInput();

        private class KeyboardInput : IInputSystem
        {
            private static KeyControl Key(KeyCode key) => key == KeyCode.Space ? Keyboard.current?.spaceKey : key == KeyCode.W ? Keyboard.current?.wKey : null;
            public bool GetKey(KeyCode key) => Key(key)?.isPressed ?? false;
            public bool GetKeyDown(KeyCode key) => Key(key)?.wasPressedThisFrame ?? false;
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        /// <summary>The loaded plug-ins by GUID, filled by the host.</summary>
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        public T Value { get; set; }
        internal ConfigEntry(T value) => Value = value;
    }

    /// <summary>
    /// An ini-style file of "[Section]" headers and "Key = Value" lines. Bind answers the saved
    /// value, and the file is written again with every bound setting, its description and default.
    /// </summary>
    public class ConfigFile
    {
        private readonly Dictionary<(string, string), string> saved = new Dictionary<(string, string), string>();
        private readonly List<(string section, string key, string text)> bound = new List<(string, string, string)>();
        public string ConfigFilePath { get; }

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            string section = "";
            foreach (string line in File.Exists(configPath) ? File.ReadAllLines(configPath) : Array.Empty<string>())
            {
                string l = line.Trim();
                int eq = l.IndexOf('=');
                if (l.StartsWith("[") && l.EndsWith("]")) section = l.Substring(1, l.Length - 2);
                else if (eq > 0 && !l.StartsWith("#")) saved[(section, l.Substring(0, eq).Trim())] = l.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T>(saved.TryGetValue((section, key), out string text)
                ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture) : defaultValue);
            string value = Convert.ToString(entry.Value, CultureInfo.InvariantCulture);
            bound.Add((section, key, $"## {description}\n# Setting type: {typeof(T).Name}\n# Default value: {Convert.ToString(defaultValue, CultureInfo.InvariantCulture)}\n{key} = {value}\n"));
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, string.Concat(bound.GroupBy(b => b.section).Select(g => $"[{g.Key}]\n\n{string.Join("\n", g.Select(b => b.text))}\n")));
            return entry;
        }
    }
}

namespace BepInEx.Logging
{
    /// <summary>Prints each message to the console as "[Level:Source] message".</summary>
    public class ManualLogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) => SourceName = sourceName;

        private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName,10}] {data}");
        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);
    }

    /// <summary>Forwards what Unity logs to BepInEx's console.</summary>
    public class UnityLogSource
    {
        private readonly ManualLogSource source = new ManualLogSource("Unity Log");

        public UnityLogSource() => Application.logMessageReceived += OnUnityLogMessageReceived;

        private void OnUnityLogMessageReceived(string message, string stackTrace, LogType type)
        {
            if (type == LogType.Warning) source.LogWarning(message);
            else if (type == LogType.Log) source.LogInfo(message);
            else source.LogError(message);
        }
    }
}
