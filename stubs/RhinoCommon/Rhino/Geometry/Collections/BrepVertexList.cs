// Stand-in for the host SDK: Rhino.Geometry.Collections.BrepVertexList, the vertices of a Brep.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry.Collections
{
  public class BrepVertexList : IEnumerable<BrepVertex>, IReadOnlyList<BrepVertex>
  {
    readonly Brep _brep;
    readonly IList<BrepVertex> _items;

    internal BrepVertexList(Brep brep) : this(brep, brep._vertices) { }
    internal BrepVertexList(Brep brep, IList<BrepVertex> items) { _brep = brep; _items = items; }

    public int Count => _items.Count;
    public BrepVertex this[int index] => _items[index];

    public IEnumerator<BrepVertex> GetEnumerator() => _items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
