// Stand-in for the host SDK: Rhino.Geometry.Intersect.CurveIntersections, the events of a curve
// intersection.
using System.Collections;
using System.Collections.Generic;

namespace Rhino.Geometry.Intersect
{
  public class CurveIntersections : IList<IntersectionEvent>, System.IDisposable
  {
    readonly List<IntersectionEvent> _events = new List<IntersectionEvent>();

    internal CurveIntersections() { }
    internal CurveIntersections(IEnumerable<IntersectionEvent> events) { _events.AddRange(events); }

    public int Count => _events.Count;
    public IntersectionEvent this[int index]
    {
      get => _events[index];
      set => throw new System.NotSupportedException();
    }
    public bool IsReadOnly => true;
    public int IndexOf(IntersectionEvent item) => _events.IndexOf(item);
    public bool Contains(IntersectionEvent item) => _events.Contains(item);
    public void CopyTo(IntersectionEvent[] array, int arrayIndex) => _events.CopyTo(array, arrayIndex);
    void IList<IntersectionEvent>.Insert(int index, IntersectionEvent item) => throw new System.NotSupportedException();
    void IList<IntersectionEvent>.RemoveAt(int index) => throw new System.NotSupportedException();
    void ICollection<IntersectionEvent>.Add(IntersectionEvent item) => throw new System.NotSupportedException();
    void ICollection<IntersectionEvent>.Clear() => throw new System.NotSupportedException();
    bool ICollection<IntersectionEvent>.Remove(IntersectionEvent item) => throw new System.NotSupportedException();
    public IEnumerator<IntersectionEvent> GetEnumerator() => _events.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    public void Dispose() { }
  }
}
