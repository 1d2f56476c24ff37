// Stand-in for the host SDK: Rhino.DocObjects.Tables.LightTable, the lights of a document, in memory.
// A new document has none.
using System.Collections.Generic;

namespace Rhino.DocObjects.Tables
{
  public sealed class LightTable
  {
    readonly List<LightObject> m_lights = new List<LightObject>();

    internal LightTable() { }

    public int Count => m_lights.Count;
    public LightObject this[int index] => m_lights[index];
  }
}
