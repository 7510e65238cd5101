// Stand-in for the BepInEx plug-in loader, which can't be had here: only the attributes,
// BaseUnityPlugin.Config and the config file members that the plug-in calls. The config file is
// really read and written, as plain INI text, through ini-parser-netstandard.
using System;
using System.Globalization;
using System.IO;
using IniParser;
using IniParser.Model;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInProcess : Attribute
    {
        public BepInProcess(string ProcessName)
        {
            this.ProcessName = ProcessName;
        }

        public string ProcessName { get; }
    }

    public abstract class BaseUnityPlugin
    {
        protected BaseUnityPlugin()
        {
            // As the loader does: the config file is named after the plug-in's own GUID.
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Config = new Configuration.ConfigFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BepInEx", "config", info.GUID + ".cfg"));
        }

        public Configuration.ConfigFile Config { get; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly FileIniDataParser _parser = new FileIniDataParser();
        private readonly IniData _data;

        public ConfigFile(string configPath)
        {
            ConfigFilePath = configPath;
            _data = File.Exists(configPath) ? _parser.ReadFile(configPath) : new IniData();
        }

        public string ConfigFilePath { get; }

        /// <summary>
        /// Each call makes a new entry; the real BepInEx Bind hands back the entry already bound to
        /// that section and key, and it parses values with its own type converters, not
        /// Convert.ChangeType.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (!_data.Sections.ContainsSection(section)) _data.Sections.AddSection(section);
            var keys = _data.Sections[section];
            var value = defaultValue;
            if (keys.ContainsKey(key))
                value = (T)Convert.ChangeType(keys[key], typeof(T), CultureInfo.InvariantCulture);
            else
            {
                keys.AddKey(key);
                keys.GetKeyData(key).Comments.Add(" " + description);
            }
            var entry = new ConfigEntry<T>(this, section, key);
            entry.Value = value;
            return entry;
        }

        internal void Set(string section, string key, object value)
        {
            _data[section][key] = Convert.ToString(value, CultureInfo.InvariantCulture);
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            _parser.WriteFile(ConfigFilePath, _data);
        }
    }

    public class ConfigEntry<T>
    {
        private readonly ConfigFile _file;
        private readonly string _section;
        private readonly string _key;
        private T _value;

        internal ConfigEntry(ConfigFile file, string section, string key)
        {
            _file = file;
            _section = section;
            _key = key;
        }

        /// <summary>Setting the value saves the config file, as the loader does.</summary>
        public T Value
        {
            get { return _value; }
            // This stub writes the whole file on every set, even when the value is unchanged; the
            // real loader skips an unchanged value.
            set
            {
                _value = value;
                _file.Set(_section, _key, value);
            }
        }
    }
}
