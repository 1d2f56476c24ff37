// Stand-in for the host SDK: Rhino.DocObjects.Tables.GroupTable, the groups of a document, in memory.
using System.Collections.Generic;

namespace Rhino.DocObjects.Tables
{
  public sealed class GroupTable
  {
    readonly List<string> m_names = new List<string>();

    internal GroupTable(RhinoDoc doc) { }

    public int Count => m_names.Count;

    public int Add() => Add(string.Empty);

    /// <summary>The index of the group with the name, or RhinoMath.UnsetIntIndex.</summary>
    public int Find(string groupName)
    {
      int index = m_names.FindIndex(n => n.Length > 0 && string.Equals(n, groupName, System.StringComparison.OrdinalIgnoreCase));
      return index >= 0 ? index : RhinoMath.UnsetIntIndex;
    }

    public int Add(string groupName)
    {
      m_names.Add(groupName ?? string.Empty);
      return m_names.Count - 1;
    }
  }
}
