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

    public int Add(string groupName)
    {
      m_names.Add(groupName ?? string.Empty);
      return m_names.Count - 1;
    }
  }
}
