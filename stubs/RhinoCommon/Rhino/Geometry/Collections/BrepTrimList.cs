// Stand-in for the host SDK: Rhino.Geometry.Collections.BrepTrimList, the trims of a Brep.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry.Collections
{
  public class BrepTrimList : IEnumerable<BrepTrim>, IReadOnlyList<BrepTrim>
  {
    readonly Brep _brep;
    readonly IList<BrepTrim> _items;

    internal BrepTrimList(Brep brep) : this(brep, brep._trims) { }
    internal BrepTrimList(Brep brep, IList<BrepTrim> items) { _brep = brep; _items = items; }

    public int Count => _items.Count;
    public BrepTrim this[int index] => _items[index];

    public IEnumerator<BrepTrim> GetEnumerator() => _items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
