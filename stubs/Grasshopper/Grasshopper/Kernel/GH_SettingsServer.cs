// Stand-in for the older node editor's SDK: the editor's settings, by key, kept in memory.
using System.Collections.Generic;

namespace Grasshopper.Kernel
{
  public class GH_SettingsServer
  {
    readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

    public int GetValue(string key, int @default) => m_values.TryGetValue(key, out var value) && value is int i ? i : @default;

    public void SetValue(string key, int value) => m_values[key] = value;
  }
}
