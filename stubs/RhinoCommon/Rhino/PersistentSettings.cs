// Stand-in for the host SDK: Rhino.PersistentSettings, a tree of named values. Held in memory for
// the life of the process (the host would keep them in its settings files).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Rhino
{
  /// <summary>
  /// Keeps a tree of values and child trees in memory, keyed without regard to case, with one root
  /// per plug-in id and one for the application. Nothing written here is saved, unlike the host,
  /// which keeps these settings in its settings files, so a value set in one run is gone in the
  /// next.
  /// </summary>
  public class PersistentSettings
  {
    static readonly Dictionary<Guid, PersistentSettings> g_plugin_settings = new Dictionary<Guid, PersistentSettings>();
    static PersistentSettings g_app_settings;

    readonly Dictionary<string, object> m_values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<string, PersistentSettings> m_children = new Dictionary<string, PersistentSettings>(StringComparer.OrdinalIgnoreCase);

    public PersistentSettings() { }

    public static PersistentSettings RhinoAppSettings => g_app_settings ?? (g_app_settings = new PersistentSettings { Parent = new PlugInSettings(RhinoApp.CurrentRhinoId) });

    public static PersistentSettings FromPlugInId(Guid pluginId)
    {
      if (!g_plugin_settings.TryGetValue(pluginId, out var settings))
        g_plugin_settings[pluginId] = settings = new PersistentSettings { Parent = new PlugInSettings(pluginId) };
      return settings;
    }

    public bool HiddenFromUserInterface { get; set; }

    public ICollection<string> ChildKeys => m_children.Keys;

    /// <summary>The settings this one is a child of (null at the top) and its key there.</summary>
    public PersistentSettings Owner { get; private set; }
    public string Key { get; private set; }
    /// <summary>The settings of the plug-in (or of the application) this tree belongs to.</summary>
    public PlugInSettings Parent { get; private set; }
    /// <summary>Whether these are a command's defaults; the stand-in keeps none.</summary>
    public bool IsCommandsSettings { get; }
    /// <summary>Whether a settings store should read this tree's child keys again.</summary>
    public bool SyncChildKeys { get; set; }
    /// <summary>Whether a settings store should read this tree's keys again.</summary>
    public bool SyncKeys { get; set; }
    public Dictionary<string, PersistentSettings> Children => m_children;
    /// <summary>The values, each as a setting value (a copy, with its text form).</summary>
    public Dictionary<string, SettingValue> Settings => m_values.ToDictionary(kv => kv.Key, kv => new SettingValue(this, kv.Key, kv.Value), StringComparer.OrdinalIgnoreCase);

    public PersistentSettings AddChild(string key)
    {
      if (!m_children.TryGetValue(key, out var child))
        m_children[key] = child = new PersistentSettings { Owner = this, Key = key, Parent = Parent };
      return child;
    }

    public PersistentSettings GetChild(string key)
    {
      if (TryGetChild(key, out var child))
        return child;
      throw new KeyNotFoundException(key);
    }

    public bool TryGetChild(string key, out PersistentSettings value) => m_children.TryGetValue(key, out value);

    bool TryGet<T>(string key, out T value)
    {
      if (m_values.TryGetValue(key, out var o) && o is T t)
      {
        value = t;
        return true;
      }
      value = default;
      return false;
    }

    T Get<T>(string key, T defaultValue) => TryGet(key, out T value) ? value : defaultValue;

    T Get<T>(string key)
    {
      if (TryGet(key, out T value))
        return value;
      throw new KeyNotFoundException(key);
    }

    public void SetBool(string key, bool value) => m_values[key] = value;
    public bool GetBool(string key) => Get<bool>(key);
    public bool GetBool(string key, bool defaultValue) => Get(key, defaultValue);
    public bool TryGetBool(string key, out bool value) => TryGet(key, out value);

    public void SetInteger(string key, int value) => m_values[key] = value;
    public int GetInteger(string key) => Get<int>(key);
    public int GetInteger(string key, int defaultValue) => Get(key, defaultValue);
    public bool TryGetInteger(string key, out int value) => TryGet(key, out value);

    public void SetDouble(string key, double value) => m_values[key] = value;
    public double GetDouble(string key) => Get<double>(key);
    public double GetDouble(string key, double defaultValue) => Get(key, defaultValue);
    public bool TryGetDouble(string key, out double value) => TryGet(key, out value);

    public void SetString(string key, string value) => m_values[key] = value;
    public string GetString(string key) => Get<string>(key);
    public string GetString(string key, string defaultValue) => Get(key, defaultValue);
    public bool TryGetString(string key, out string value) => TryGet(key, out value);

    public void SetColor(string key, Color value) => m_values[key] = value;
    public bool TryGetColor(string key, out Color value) => TryGet(key, out value);
    public Color GetColor(string key, Color defaultValue) => Get(key, defaultValue);

    public void SetPoint(string key, Point value) => m_values[key] = value;
    public Point GetPoint(string key, Point defaultValue) => Get(key, defaultValue);

    public void SetRectangle(string key, Rectangle value) => m_values[key] = value;
    public bool TryGetRectangle(string key, out Rectangle value) => TryGet(key, out value);

    public void SetStringList(string key, string[] value) => m_values[key] = value?.ToArray();

    public void SetStringDictionary(string key, KeyValuePair<string, string>[] value) => m_values[key] = value?.ToArray();

    public void SetEnumValue<T>(string key, T value) where T : struct, IConvertible => m_values[key] = value;
    public T GetEnumValue<T>(string key, T defaultValue) where T : struct, IConvertible => Get(key, defaultValue);
  }
}
