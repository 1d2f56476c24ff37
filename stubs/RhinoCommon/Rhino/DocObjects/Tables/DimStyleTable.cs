// Stand-in for the host SDK: Rhino.DocObjects.Tables.DimStyleTable, the dimension styles of a document.
// A new document has one style, "Default".
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.DocObjects.Tables
{
  public sealed class DimStyleTable
  {
    readonly List<DimensionStyle> m_styles = new List<DimensionStyle> { new DimensionStyle { Name = "Default" } };

    internal DimStyleTable(RhinoDoc doc) { }

    public DimensionStyle this[int index] => m_styles[index];

    /// <summary>Adds the style; its index.</summary>
    public int Add(DimensionStyle dimstyle, bool reference)
    {
      m_styles.Add(dimstyle);
      return m_styles.Count - 1;
    }

    public DimensionStyle Find(Guid id, bool ignoreDeleted) => m_styles.FirstOrDefault(s => s.Id == id);
  }
}
