// Stand-in for the host SDK: Rhino.FileIO.File3dmStringTable, the user text of a model file.
using System.Collections.Generic;

namespace Rhino.FileIO
{
  public class File3dmStringTable
  {
    readonly List<KeyValuePair<string, string>> m_items = new List<KeyValuePair<string, string>>();

    internal File3dmStringTable() { }

    public int Count => m_items.Count;
    public string GetKey(int i) => m_items[i].Key;
    public string GetValue(int i) => m_items[i].Value;

    public void SetString(string key, string value)
    {
      int i = m_items.FindIndex(kv => kv.Key == key);
      if (i >= 0)
        m_items[i] = new KeyValuePair<string, string>(key, value);
      else
        m_items.Add(new KeyValuePair<string, string>(key, value));
    }
  }
}
