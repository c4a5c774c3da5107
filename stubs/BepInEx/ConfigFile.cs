// Stand-in for BepInEx's ConfigFile: a real .cfg file of [Section] / Key = Value lines with comments.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        readonly BepInPlugin _owner;
        readonly List<IConfigEntry> _entries = new List<IConfigEntry>();
        // Values read from the file that no entry is bound to (yet); kept when saving.
        readonly Dictionary<(string Section, string Key), string> _orphans = new Dictionary<(string, string), string>();

        /// <summary>
        /// BepInEx's ConfigFile also has a SaveOnConfigSet property that turns off the saves on
        /// Bind and on change; this stub has none.
        /// </summary>
        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
        {
            ConfigFilePath = configPath;
            _owner = ownerMetadata;
            if (File.Exists(configPath)) Reload();
            if (saveOnInit) Save();
        }

        public string ConfigFilePath { get; }


        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description, null));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var existing = Find(section, key);
            if (existing != null) return (ConfigEntry<T>)existing;
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, configDescription);
            if (_orphans.TryGetValue((section, key), out string text))
            {
                _orphans.Remove((section, key));
                if (TryParse(text, typeof(T), out object parsed)) entry.Load((T)parsed);
            }
            _entries.Add(entry);
            // Like the loader: every Bind and every value change writes the file.
            Save();
            return entry;
        }

        // The host's "set SECTION | KEY | VALUE": parse with the entry's type and set it (event, save).
        internal bool TrySetSerialized(string section, string key, string value)
        {
            var entry = Find(section, key);
            if (entry == null || !TryParse(value, entry.SettingType, out object parsed)) return false;
            entry.BoxedValue = parsed;
            return true;
        }

        internal IConfigEntry Find(string section, string key) =>
            _entries.FirstOrDefault(e => e.Section == section && e.Key == key);

        internal void Reload()
        {
            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq < 0) continue;
                _orphans[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
        }

        internal void Save()
        {
            var sb = new StringBuilder();
            if (_owner != null)
            {
                sb.AppendLine($"## Settings file was created by plugin {_owner.Name} v{_owner.Version}");
                sb.AppendLine($"## Plugin GUID: {_owner.GUID}");
                sb.AppendLine();
            }
            var sections = _entries.Select(e => e.Section).Concat(_orphans.Keys.Select(k => k.Section))
                .Distinct().OrderBy(s => s, StringComparer.Ordinal);
            foreach (string section in sections)
            {
                sb.AppendLine("[" + section + "]");
                sb.AppendLine();
                foreach (var e in _entries.Where(e => e.Section == section))
                {
                    string description = e.Description.Description;
                    if (description.Length > 0)
                        foreach (string l in description.Split('\n')) sb.AppendLine("## " + l.TrimEnd('\r'));
                    sb.AppendLine("# Setting type: " + e.SettingType.Name);
                    sb.AppendLine("# Default value: " + ToText(e.BoxedDefault));
                    if (e.Description.AcceptableValues != null)
                        sb.AppendLine(e.Description.AcceptableValues.ToDescriptionString());
                    else if (e.SettingType.IsEnum)
                        sb.AppendLine("# Acceptable values: " + string.Join(", ", Enum.GetNames(e.SettingType)));
                    sb.AppendLine(e.Key + " = " + ToText(e.BoxedValue));
                    sb.AppendLine();
                }
                foreach (var o in _orphans.Where(o => o.Key.Section == section))
                {
                    sb.AppendLine(o.Key.Key + " = " + o.Value);
                    sb.AppendLine();
                }
            }
            string dir = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }

        // Values as written in the file: invariant numbers, enum names, Color as RRGGBBAA hex,
        // Vector2 as {"x":1,"y":2}; strings plain.
        internal static string ToText(object value)
        {
            switch (value)
            {
                case null: return "";
                case bool b: return b ? "true" : "false";
                case float f: return f.ToString(CultureInfo.InvariantCulture);
                case Color c: return Hex(c.r) + Hex(c.g) + Hex(c.b) + Hex(c.a);
                case Vector2 v:
                    return "{\"x\":" + ToText(v.x) + ",\"y\":" + ToText(v.y) + "}";
                case IFormattable n when !(value is Enum): return n.ToString(null, CultureInfo.InvariantCulture);
                default: return value.ToString();
            }
        }

        static string Hex(float channel) => ((int)Math.Round(Math.Clamp(channel, 0f, 1f) * 255f)).ToString("X2");

        internal static bool TryParse(string text, Type type, out object value)
        {
            value = null;
            text = text.Trim();
            var inv = CultureInfo.InvariantCulture;
            // Only string, bool, int, float, enums, Color and Vector2 parse here and any other
            // type fails, while BepInEx's TomlTypeConverter also handles types such as double,
            // long and decimal.
            if (type == typeof(string)) value = text;
            else if (type == typeof(bool) && bool.TryParse(text, out bool b)) value = b;
            else if (type == typeof(int) && int.TryParse(text, NumberStyles.Integer, inv, out int i)) value = i;
            else if (type == typeof(float) && float.TryParse(text, NumberStyles.Float, inv, out float f)) value = f;
            else if (type.IsEnum && Enum.TryParse(type, text, true, out object e) && Enum.IsDefined(type, e)) value = e;
            else if (type == typeof(Color)) value = ParseColor(text);
            else if (type == typeof(Vector2)) value = ParseVector2(text);
            return value != null;
        }

        // "RRGGBB" or "RRGGBBAA", with or without a leading '#'.
        static object ParseColor(string text)
        {
            string h = text.TrimStart('#');
            if (h.Length == 6) h += "FF";
            if (h.Length != 8 || !uint.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint rgba))
                return null;
            return new Color((rgba >> 24 & 255) / 255f, (rgba >> 16 & 255) / 255f, (rgba >> 8 & 255) / 255f, (rgba & 255) / 255f);
        }

        // {"x":1,"y":2}; a plain "1, 2" is read too.
        static object ParseVector2(string text)
        {
            string[] parts = text.Trim('{', '}', ' ').Split(',');
            if (parts.Length != 2) return null;
            var xy = new float[2];
            for (int i = 0; i < 2; i++)
            {
                string n = parts[i].Substring(parts[i].LastIndexOf(':') + 1).Trim();
                if (!float.TryParse(n, NumberStyles.Float, CultureInfo.InvariantCulture, out xy[i])) return null;
            }
            return new Vector2(xy[0], xy[1]);
        }
    }
}
