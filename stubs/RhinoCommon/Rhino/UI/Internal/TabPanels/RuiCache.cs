// Stand-in for the host SDK: the host's cache of loaded tool bar layout files, by path.
using System;
using System.Collections.Generic;

namespace Rhino.UI.Internal.TabPanels
{
  public sealed class RuiCache
  {
    readonly Dictionary<string, RuiLayout> m_files = new Dictionary<string, RuiLayout>(StringComparer.OrdinalIgnoreCase);
    public static RuiCache GlobalInstance { get; } = new RuiCache();
    public bool TryGetRuiFile(string path, out RuiLayout file) { lock (m_files) return m_files.TryGetValue(path, out file); }
    public bool TryAddRuiFile(RuiLayout file) { lock (m_files) { if (m_files.ContainsKey(file.Path)) return false; m_files[file.Path] = file; return true; } }
    public bool TryRemoveRuiFile(RuiLayout file, bool unload) { lock (m_files) return m_files.Remove(file.Path); }
  }
}
