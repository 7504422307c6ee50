// Stand-in for the BepInEx mod loader: the plugin attribute, the plugin base class, its logger and its config file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID, Name, Version;

        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
            Version = version;
        }
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        protected ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            BepInPlugin info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _Name;

        public ManualLogSource(string name)
        {
            _Name = name;
        }

        public void LogError(object data)
        {
            // Writes straight to the console, where the tests read it, unlike BepInEx, which
            // passes the message to its log listeners.
            Console.WriteLine("[Error: " + _Name + "] " + data);
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }

    /// <summary>
    /// Reads "key = value" lines under "[section]" headers; lines starting with # are comments.
    /// </summary>
    public class ConfigFile
    {
        private readonly Dictionary<(string, string), string> _Values = new Dictionary<(string, string), string>();

        public ConfigFile(string path)
        {
            string section = "";
            foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                string text = line.Trim();
                int equals = text.IndexOf('=');
                if (text.StartsWith("["))
                {
                    section = text.Trim('[', ']');
                }
                else if (equals > 0 && !text.StartsWith("#"))
                {
                    _Values[(section, text.Substring(0, equals).Trim())] = text.Substring(equals + 1).Trim();
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            // The description is ignored and nothing is written to the file, unlike BepInEx, which
            // saves each bound setting with its default.
            T value = _Values.TryGetValue((section, key), out string text) ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture) : defaultValue;
            return new ConfigEntry<T> { Value = value };
        }
    }
}
