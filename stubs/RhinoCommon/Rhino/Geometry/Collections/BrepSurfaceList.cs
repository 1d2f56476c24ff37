// Stand-in for the host SDK: Rhino.Geometry.Collections.BrepSurfaceList, the surfaces of a Brep's faces.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry.Collections
{
  public class BrepSurfaceList : IEnumerable<Surface>, IReadOnlyList<Surface>
  {
    readonly Brep _brep;
    internal BrepSurfaceList(Brep brep) { _brep = brep; }

    /// <summary>
    /// There is one surface per face here, while RhinoCommon faces may share surfaces.
    /// </summary>
    public int Count => _brep._recipes.Count;
    public Surface this[int index] => _brep._recipes[index].Surface;
    public IEnumerator<Surface> GetEnumerator() => _brep._recipes.Select(r => r.Surface).GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
