// Stand-in for the host SDK: Rhino.DocObjects.Tables.RenderMaterialTable, the render materials of a
// document. Changes are bracketed by BeginChange and EndChange, which may nest.
using System;
using Rhino.Render;

namespace Rhino.DocObjects.Tables
{
  public sealed class RenderMaterialTable
  {
    int m_change_depth;

    internal RenderMaterialTable() { }

    public bool BeginChange(RenderContent.ChangeContexts changeContext)
    {
      m_change_depth++;
      return true;
    }

    public bool EndChange()
    {
      if (m_change_depth == 0)
        throw new InvalidOperationException("EndChange() called without BeginChange()");
      m_change_depth--;
      return true;
    }
  }
}
