// Stand-in for the host SDK: Rhino.Geometry.Collections.BrepLoopList, the loops of a Brep.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry.Collections
{
  public class BrepLoopList : IEnumerable<BrepLoop>, IReadOnlyList<BrepLoop>
  {
    readonly Brep _brep;
    readonly IList<BrepLoop> _items;

    internal BrepLoopList(Brep brep) : this(brep, brep._loops) { }
    internal BrepLoopList(Brep brep, IList<BrepLoop> items) { _brep = brep; _items = items; }

    public int Count => _items.Count;
    public BrepLoop this[int index] => _items[index];

    public IEnumerator<BrepLoop> GetEnumerator() => _items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
