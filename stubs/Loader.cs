// Stand-in for the mod loader (BepInEx): it makes the plug-in, its log and its settings file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BepInEx
{
    public sealed class BepInPlugin : Attribute
    {
        public readonly string GUID, Name;

        /// <summary>
        /// The version argument is ignored in this stub, unlike BepInEx, whose attribute keeps it
        /// as its Version property.
        /// </summary>
        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
        }
    }

    public abstract class BaseUnityPlugin
    {
        protected Logging.ManualLogSource Logger { get; }
        public Configuration.ConfigFile Config { get; }

        // The current folder is the game's.
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new Logging.ManualLogSource { Source = info.Name };
            Config = new Configuration.ConfigFile("BepInEx/config/" + info.GUID + ".cfg");
        }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        internal string Source;

        /// <summary>
        /// This stub writes straight to the console, which the tests capture; BepInEx instead
        /// passes log events to its registered listeners.
        /// </summary>
        public void LogInfo(object data) => System.Console.WriteLine("[Info: " + Source + "] " + data);
        public void LogWarning(object data) => System.Console.WriteLine("[Warning: " + Source + "] " + data);
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<string, string> read = new Dictionary<string, string>();
        private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

        public ConfigFile(string path)
        {
            this.path = path;
            string section = "";
            foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                int equals = line.IndexOf('=');
                if (line.StartsWith("[")) section = line.Trim().Trim('[', ']');
                else if (equals > 0 && !line.StartsWith("#"))
                    read[section + "." + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = (ConfigEntry<T>)entries.Find(e => e.Section == section && e.Key == key);
            if (entry != null) return entry;

            string text;
            T value = !read.TryGetValue(section + "." + key, out text) ? defaultValue
                : typeof(T) == typeof(KeyboardShortcut) ? (T)(object)new KeyboardShortcut(text)
                : (T)Convert.ChangeType(text, typeof(T));
            entry = new ConfigEntry<T> { Owner = this, Section = section, Key = key, Description = description, BoxedValue = value };
            entries.Add(entry);
            Save();
            return entry;
        }

        internal void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, entries.GroupBy(e => e.Section).SelectMany(section => new[] { "[" + section.Key + "]" }
                .Concat(section.SelectMany(e => new[] { "# " + e.Description, e.Key + " = " + e.BoxedValue, "" }))));
        }
    }

    public class ConfigEntryBase
    {
        public string Section, Key, Description;
        internal object BoxedValue;
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        internal ConfigFile Owner;

        public event EventHandler SettingChanged;

        public T Value
        {
            get => (T)BoxedValue;
            set
            {
                if (Equals(BoxedValue, value)) return;
                BoxedValue = value;
                Owner.Save();
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public struct KeyboardShortcut
    {
        public static readonly KeyboardShortcut Empty = new KeyboardShortcut("");

        private readonly string key;

        public KeyboardShortcut(string key) => this.key = key;

        public bool IsDown() => key != "" && Keyboard.KeysDown.Contains(key);

        public override string ToString() => key;
    }
}
