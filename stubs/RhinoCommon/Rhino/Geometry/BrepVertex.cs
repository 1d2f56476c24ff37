// Stand-in for the host SDK: Rhino.Geometry.BrepVertex, a corner of a Brep's edges.
using System.Collections.Generic;

namespace Rhino.Geometry
{
  public class BrepVertex : Point
  {
    readonly Brep _brep;
    internal readonly List<int> _edges = new List<int>();

    internal BrepVertex(Brep brep, int index, Point3d location) : base(location)
    {
      _brep = brep;
      VertexIndex = index;
    }

    public Brep Brep => _brep;
    public int VertexIndex { get; }
    public ComponentIndex ComponentIndex() => new ComponentIndex(ComponentIndexType.BrepVertex, VertexIndex);
  }
}
