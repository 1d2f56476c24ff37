// Stand-in for the host SDK: Rhino.DocObjects.Tables.LinetypeTable, the linetypes of a document: the
// host's standard set ("Continuous" is index -1).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.DocObjects.Tables
{
  public sealed class LinetypeTable
  {
    static readonly string[] g_standard = { "Border", "Center", "DashDot", "Dashed", "Dots", "Hidden" };
    readonly Linetype m_continuous = new Linetype { Name = "Continuous", Index = -1 };
    readonly List<Linetype> m_linetypes;

    internal LinetypeTable()
    {
      m_linetypes = g_standard.Select((n, i) => new Linetype { Name = n, Index = i }).ToList();
    }

    public int Count => m_linetypes.Count;

    public Linetype FindIndex(int index) => index < 0 ? m_continuous : index < m_linetypes.Count ? m_linetypes[index] : null;

    public Linetype FindName(string name) =>
      string.Equals(name, m_continuous.Name, StringComparison.OrdinalIgnoreCase)
        ? m_continuous
        : m_linetypes.FirstOrDefault(l => !l.IsDeleted && string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase));
  }
}
