// Stand-in for the host SDK: Rhino.Collections.ArchivableDictionary (user data: string keys to simple values), kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.Collections
{
  [Serializable]
  public class ArchivableDictionary
  {
    readonly Dictionary<string, object> m_items = new Dictionary<string, object>();

    public int Count => m_items.Count;
    public string[] Keys => m_items.Keys.ToArray();

    public ArchivableDictionary Clone()
    {
      var rc = new ArchivableDictionary();
      foreach (var kv in m_items)
        rc.m_items[kv.Key] = kv.Value;
      return rc;
    }

    public bool TryGetValue(string key, out object value) => m_items.TryGetValue(key, out value);
    /// <summary>The value under a key; a missing key throws KeyNotFoundException.</summary>
    public object this[string key] => m_items[key];
    public bool Remove(string key) => m_items.Remove(key);

    /// <summary>
    /// Set returns nothing in this stub, whereas RhinoCommon's Set returns a bool telling whether
    /// the value was stored.
    /// </summary>
    public void Set(string key, string value) => m_items[key] = value;
    public void Set(string key, bool value) => m_items[key] = value;
    public void Set(string key, int value) => m_items[key] = value;
    public void Set(string key, double value) => m_items[key] = value;
    public void Set(string key, Guid value) => m_items[key] = value;
    public void Set(string key, Interval value) => m_items[key] = value;
    public void Set(string key, Point3d value) => m_items[key] = value;
    public void Set(string key, Vector3d value) => m_items[key] = value;
    public void Set(string key, Plane value) => m_items[key] = value;
    public void Set(string key, Transform value) => m_items[key] = value;
    public void Set(string key, System.Drawing.Color value) => m_items[key] = value;
    public void Set(string key, IEnumerable<byte> value) => m_items[key] = value?.ToArray();

    bool TryGet<T>(string key, out T value)
    {
      if (m_items.TryGetValue(key, out var raw) && raw is T t)
      {
        value = t;
        return true;
      }
      value = default;
      return false;
    }

    public bool TryGetBool(string key, out bool value) => TryGet(key, out value);
    public bool TryGetInteger(string key, out int value) => TryGet(key, out value);
    public bool TryGetDouble(string key, out double value) => TryGet(key, out value);
    public bool TryGetString(string key, out string value) => TryGet(key, out value);

    public int GetInteger(string key, int defaultValue) => TryGet(key, out int value) ? value : defaultValue;
    public string GetString(string key) => GetString(key, null);
    public string GetString(string key, string defaultValue) => TryGet(key, out string value) ? value : defaultValue;
    public Guid GetGuid(string key, Guid defaultValue) => TryGet(key, out Guid value) ? value : defaultValue;
  }
}
