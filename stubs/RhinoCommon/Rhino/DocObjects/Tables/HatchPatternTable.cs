// Stand-in for the host SDK: Rhino.DocObjects.Tables.HatchPatternTable, the hatch patterns of a document:
// the host's standard set.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.DocObjects.Tables
{
  public sealed class HatchPatternTable
  {
    static readonly string[] g_standard = { "Solid", "Hatch1", "Hatch2", "Hatch3", "HatchDash", "Grid", "Grid60", "Plus", "Squares" };
    readonly List<HatchPattern> m_patterns;

    internal HatchPatternTable()
    {
      m_patterns = g_standard.Select((n, i) => new HatchPattern { Name = n, Index = i }).ToList();
    }

    public int Count => m_patterns.Count;

    /// <summary>Adds a copy of the pattern; its index, or -1 when the name is empty or taken.</summary>
    public int Add(HatchPattern pattern)
    {
      if (pattern == null || string.IsNullOrEmpty(pattern.Name) || FindName(pattern.Name) != null)
        return -1;
      m_patterns.Add(new HatchPattern { Name = pattern.Name, Index = m_patterns.Count });
      return m_patterns.Count - 1;
    }

    public HatchPattern FindIndex(int index) => index >= 0 && index < m_patterns.Count ? m_patterns[index] : null;

    public HatchPattern FindName(string name) =>
      m_patterns.FirstOrDefault(p => !p.IsDeleted && string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
  }
}
