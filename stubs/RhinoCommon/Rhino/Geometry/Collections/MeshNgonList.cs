// Stand-in for the host SDK: Rhino.Geometry.Collections.MeshNgonList, the n-gons of a Mesh (groups of
// faces with a boundary of vertices). Finding planar n-gons is a plain stand-in.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry.Collections
{
  public class MeshNgonList : IEnumerable<MeshNgon>
  {
    readonly Mesh _mesh;
    internal MeshNgonList(Mesh mesh) { _mesh = mesh; }

    public int Count => _mesh._ngons.Count;

    public MeshNgon this[int index] => _mesh._ngons[index];

    public int AddNgon(MeshNgon ngon) { _mesh._ngons.Add(ngon); return _mesh._ngons.Count - 1; }
    public void Clear() => _mesh._ngons.Clear();
    public int AddPlanarNgons(double planarTolerance) => 0;
    public int AddPlanarNgons(double planarTolerance, int minimumNgonVertexCount, int minimumNgonFaceCount, bool allowHoles) => 0;

    public IEnumerator<MeshNgon> GetEnumerator() => _mesh._ngons.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
