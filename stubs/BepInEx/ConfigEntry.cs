// Stand-in for BepInEx's config entry, description and acceptable values (range clamps, list picks).
using System;
using System.Collections.Generic;
using System.Linq;

namespace BepInEx.Configuration
{
    // What the file needs of an entry without knowing its type.
    internal interface IConfigEntry
    {
        string Section { get; }
        string Key { get; }
        Type SettingType { get; }
        object BoxedDefault { get; }
        object BoxedValue { get; set; }
        ConfigDescription Description { get; }
    }

    public sealed class ConfigEntry<T> : IConfigEntry
    {
        readonly ConfigFile _file;
        T _value;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, ConfigDescription description)
        {
            _file = file;
            Section = section;
            Key = key;
            DefaultValue = defaultValue;
            Description = description ?? new ConfigDescription("", null);
            _value = Clamp(defaultValue);
        }

        public event EventHandler SettingChanged;

        internal string Section { get; }
        internal string Key { get; }
        internal T DefaultValue { get; }
        internal ConfigDescription Description { get; }

        public T Value
        {
            get => _value;
            // The setter is internal here, while BepInEx's ConfigEntry<T>.Value has a public
            // setter that plug-in code can assign.
            internal set
            {
                T v = Clamp(value);
                if (EqualityComparer<T>.Default.Equals(v, _value)) return;
                _value = v;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                // Saves after every change; BepInEx saves at this point only while the file's
                // SaveOnConfigSet is true.
                _file.Save();
            }
        }

        // Sets the value read from the file: clamped, no event, no save.
        internal void Load(T value) => _value = Clamp(value);

        T Clamp(T value)
        {
            var acceptable = Description.AcceptableValues;
            return acceptable == null ? value : (T)acceptable.Clamp(value, DefaultValue);
        }

        string IConfigEntry.Section => Section;
        string IConfigEntry.Key => Key;
        Type IConfigEntry.SettingType => typeof(T);
        object IConfigEntry.BoxedDefault => DefaultValue;
        object IConfigEntry.BoxedValue { get => Value; set => Value = (T)value; }
        ConfigDescription IConfigEntry.Description => Description;
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues)
        {
            Description = description ?? "";
            AcceptableValues = acceptableValues;
        }

        internal string Description { get; }
        internal AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        // Returns an acceptable value for value; fallback is the entry's default.
        internal abstract object Clamp(object value, object fallback);

        // The "# Acceptable ..." comment line written in the file.
        internal abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        readonly T _min, _max;

        public AcceptableValueRange(T minValue, T maxValue)
        {
            _min = minValue;
            _max = maxValue;
        }

        internal override object Clamp(object value, object fallback)
        {
            if (_min.CompareTo(value) > 0) return _min;
            if (_max.CompareTo(value) < 0) return _max;
            return value;
        }

        internal override string ToDescriptionString() =>
            "# Acceptable value range: From " + ConfigFile.ToText(_min) + " to " + ConfigFile.ToText(_max);
    }

    public class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T>
    {
        readonly T[] _values;

        public AcceptableValueList(params T[] acceptableValues)
        {
            _values = acceptableValues;
        }

        // A value not in the list becomes the entry's default when that is listed, else the first value.
        internal override object Clamp(object value, object fallback)
        {
            if (_values.Any(v => v.Equals((T)value))) return value;
            if (fallback is T f && _values.Any(v => v.Equals(f))) return fallback;
            return _values[0];
        }

        internal override string ToDescriptionString() =>
            "# Acceptable values: " + string.Join(", ", _values.Select(v => ConfigFile.ToText(v)));
    }
}
