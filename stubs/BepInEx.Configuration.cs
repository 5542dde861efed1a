// Stand-in for BepInEx's config file: entries bound to a text file of [Section] and Key = Value lines,
// written on Bind, read again on Reload, each value kept inside its range.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx.Configuration;

public sealed class ConfigFile
{
    private static readonly ManualLogSource Log = new ManualLogSource("BepInEx");
    private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();
    /// <summary>
    /// The file's values when it was opened, so that each Bind can take its own.
    /// </summary>
    private readonly Dictionary<(string, string), string> stored;

    public ConfigFile(string configPath)
    {
        ConfigFilePath = configPath;
        stored = Read();
    }

    public string ConfigFilePath { get; }

    public event EventHandler<SettingChangedEventArgs> SettingChanged;

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
        Bind(section, key, defaultValue, new ConfigDescription(description));

    /// <summary>
    /// Binding a section and key that are already bound adds a second entry in this stub, and Save
    /// then writes both. BepInEx instead returns the entry that was bound first.
    /// </summary>
    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
    {
        ConfigEntry<T> entry = new ConfigEntry<T>(this, section, key, defaultValue, configDescription);
        entries.Add(entry);
        Load(entry, stored);
        Save();
        return entry;
    }

    /// <summary>
    /// Sets every bound entry from the file; each one that changes raises SettingChanged.
    /// </summary>
    public void Reload()
    {
        Dictionary<(string, string), string> values = Read();
        foreach (ConfigEntryBase entry in entries) Load(entry, values);
    }

    internal void OnSettingChanged(ConfigEntryBase entry) => SettingChanged?.Invoke(this, new SettingChangedEventArgs(entry));

    private static void Load(ConfigEntryBase entry, Dictionary<(string, string), string> values)
    {
        if (!values.TryGetValue((entry.Section, entry.Key), out string text)) return;
        if (TryParse(entry.SettingType, text, out object value)) entry.BoxedValue = value;
        else Log.LogWarning($"Config {entry.Section}.{entry.Key}: \"{text}\" is not a {entry.SettingType.Name}, keeping {Format(entry.BoxedValue)}");
    }

    private Dictionary<(string, string), string> Read()
    {
        Dictionary<(string, string), string> values = new Dictionary<(string, string), string>();
        if (!File.Exists(ConfigFilePath)) return values;

        string section = "";
        foreach (string raw in File.ReadAllLines(ConfigFilePath))
        {
            string line = raw.Trim();
            int equals = line.IndexOf('=');
            if (line.StartsWith('[') && line.EndsWith(']')) section = line[1..^1].Trim();
            else if (!line.StartsWith('#') && equals > 0) values[(section, line[..equals].Trim())] = line[(equals + 1)..].Trim();
        }
        return values;
    }

    private void Save()
    {
        StringBuilder text = new StringBuilder();
        foreach (IGrouping<string, ConfigEntryBase> section in entries.GroupBy(entry => entry.Section))
        {
            text.Append('[').Append(section.Key).AppendLine("]").AppendLine();
            foreach (ConfigEntryBase entry in section)
            {
                text.Append("## ").AppendLine(entry.Description.Description);
                text.Append("# Setting type: ").AppendLine(entry.SettingType.Name);
                text.Append("# Default value: ").AppendLine(Format(entry.DefaultValue));
                AcceptableValueBase range = entry.Description.AcceptableValues;
                if (range != null) text.Append("# ").AppendLine(range.ToDescriptionString());
                text.Append(entry.Key).Append(" = ").AppendLine(Format(entry.BoxedValue)).AppendLine();
            }
        }
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
        File.WriteAllText(ConfigFilePath, text.ToString());
    }

    /// <summary>
    /// Only bool, int, float and Color parse in this stub, with a Color as four comma-separated
    /// numbers. BepInEx's converters accept more types and store a Color as a hex string, so such a
    /// value fails here and the entry keeps its old value.
    /// </summary>
    private static bool TryParse(Type type, string text, out object value)
    {
        value = null;
        CultureInfo invariant = CultureInfo.InvariantCulture;
        if (type == typeof(bool) && bool.TryParse(text, out bool flag)) value = flag;
        else if (type == typeof(int) && int.TryParse(text, NumberStyles.Integer, invariant, out int number)) value = number;
        else if (type == typeof(float) && float.TryParse(text, NumberStyles.Float, invariant, out float real)) value = real;
        else if (type == typeof(Color))
        {
            float[] channels = text.Split(',')
                .Select(part => float.TryParse(part, NumberStyles.Float, invariant, out float channel) ? channel : float.NaN).ToArray();
            if (channels.Length == 4 && !channels.Any(float.IsNaN)) value = new Color(channels[0], channels[1], channels[2], channels[3]);
        }
        return value != null;
    }

    /// <summary>
    /// Shortest text that reads back to the same value, so a reload changes nothing it did not
    /// have to.
    /// </summary>
    private static string Format(object value) => value switch
    {
        bool flag => flag ? "true" : "false",
        Color color => FormattableString.Invariant($"{color.r}, {color.g}, {color.b}, {color.a}"),
        _ => Convert.ToString(value, CultureInfo.InvariantCulture),
    };
}

public abstract class ConfigEntryBase
{
    protected ConfigEntryBase(ConfigFile file, string section, string key, object defaultValue, ConfigDescription description)
    {
        ConfigFile = file;
        Section = section;
        Key = key;
        DefaultValue = defaultValue;
        Description = description;
    }

    internal ConfigFile ConfigFile { get; }
    internal string Section { get; }
    internal string Key { get; }
    internal object DefaultValue { get; }
    internal ConfigDescription Description { get; }
    internal abstract Type SettingType { get; }
    internal abstract object BoxedValue { get; set; }
}

public sealed class ConfigEntry<T> : ConfigEntryBase
{
    private T value;

    internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, ConfigDescription description)
        : base(file, section, key, defaultValue, description)
    {
        value = defaultValue;
    }

    /// <summary>
    /// Kept inside the entry's range; a change raises the file's SettingChanged.
    /// </summary>
    public T Value
    {
        get => value;
        // A change here only raises SettingChanged. BepInEx also saves the file on each change
        // while SaveOnConfigSet is true, which is its default.
        set
        {
            T kept = Description.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);
            if (Equals(this.value, kept)) return;
            this.value = kept;
            ConfigFile.OnSettingChanged(this);
        }
    }

    internal override Type SettingType => typeof(T);

    internal override object BoxedValue
    {
        get => Value;
        set => Value = (T)value;
    }
}

public sealed class ConfigDescription
{
    public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
    {
        Description = description;
        AcceptableValues = acceptableValues;
    }

    internal string Description { get; }
    internal AcceptableValueBase AcceptableValues { get; }
}

public abstract class AcceptableValueBase
{
    internal abstract object Clamp(object value);
    internal abstract string ToDescriptionString();
}

public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
{
    private readonly T min;
    private readonly T max;

    public AcceptableValueRange(T minValue, T maxValue)
    {
        min = minValue;
        max = maxValue;
    }

    internal override object Clamp(object value)
    {
        T given = (T)value;
        if (given.CompareTo(min) < 0) return min;
        return given.CompareTo(max) > 0 ? max : given;
    }

    internal override string ToDescriptionString() => FormattableString.Invariant($"Acceptable value range: From {min} to {max}");
}

public sealed class SettingChangedEventArgs : EventArgs
{
    public SettingChangedEventArgs(ConfigEntryBase changedSetting)
    {
        ChangedSetting = changedSetting;
    }

    public ConfigEntryBase ChangedSetting { get; }
}
