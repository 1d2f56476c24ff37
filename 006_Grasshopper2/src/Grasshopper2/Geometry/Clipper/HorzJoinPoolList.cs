/*
 * Appends a join by reusing the HorzJoin object already stored at the current size, overwriting
 * its two points, and allocating only when that slot is null.
 */
using System.Runtime.CompilerServices;

namespace Grasshopper2.Geometry.Clipper;

//This list is like PooledList omitting list lengths
internal class HorzJoinPoolList : PooledList<HorzJoin> {
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public HorzJoin Add(OutPt ltor, OutPt rtol) {
    TryGrow();
    var item = _items[_size];
    if (item == null) {
      item = new HorzJoin(ltor, rtol);
      _items[_size] = item;
    } else {
      item.op1 = ltor;
      item.op2 = rtol;
    }
    _size++;
    return item;
  }
}
