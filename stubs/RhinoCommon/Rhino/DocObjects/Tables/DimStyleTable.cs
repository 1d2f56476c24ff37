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

    public DimensionStyle Find(Guid id, bool ignoreDeleted) => m_styles.FirstOrDefault(s => s.Id == id);
  }
}
