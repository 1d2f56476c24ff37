// Stand-in for the host SDK: Rhino.DocObjects.Tables.StringTable, the document's user text (key/value
// strings, keys of the form "section\entry"), in memory and in insertion order.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.DocObjects.Tables
{
  public sealed class StringTable
  {
    readonly List<KeyValuePair<string, string>> m_items = new List<KeyValuePair<string, string>>();

    /// <summary>
    /// The document argument is ignored: entries live only in this list, while Rhino's table reads
    /// and writes the user text stored in the document itself.
    /// </summary>
    internal StringTable(RhinoDoc doc) { }

    public int Count => m_items.Count;

    int IndexOf(string key) => m_items.FindIndex(kv => string.Equals(kv.Key, key, StringComparison.OrdinalIgnoreCase));

    public string GetKey(int i) => m_items[i].Key;
    public string GetValue(int i) => m_items[i].Value;
    public string GetValue(string key) => IndexOf(key) is int i && i >= 0 ? m_items[i].Value : null;
    public string GetValue(string section, string entry) => GetValue(section + "\\" + entry);

    public string SetString(string key, string value)
    {
      int i = IndexOf(key);
      string old = i >= 0 ? m_items[i].Value : null;
      if (value == null)
      {
        if (i >= 0)
          m_items.RemoveAt(i);
      }
      else if (i >= 0)
        m_items[i] = new KeyValuePair<string, string>(m_items[i].Key, value);
      else
        m_items.Add(new KeyValuePair<string, string>(key, value));
      return old;
    }

    public string SetString(string section, string entry, string value) => SetString(section + "\\" + entry, value);

    public void Delete(string key) => SetString(key, null);
    public void Delete(string section, string entry) => SetString(section, entry, null);

    public string[] GetEntryNames(string section)
    {
      string prefix = section + "\\";
      return m_items.Where(kv => kv.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)).Select(kv => kv.Key.Substring(prefix.Length)).ToArray();
    }
  }
}
