// Stand-in for the host SDK: Rhino.Geometry.MeshNgon, an n-gon of a mesh: its boundary vertices and faces.
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
  public class MeshNgon
  {
    internal readonly int[] _boundary;
    internal readonly int[] _faces;

    MeshNgon(int[] boundary, int[] faces) { _boundary = boundary; _faces = faces; }

    public static MeshNgon Create(IList<int> meshVertexIndexList, IList<int> meshFaceIndexList)
      => new MeshNgon(meshVertexIndexList.ToArray(), meshFaceIndexList.ToArray());

    public int FaceCount => _faces.Length;
    public int this[int index] => _boundary[index];
    public uint[] BoundaryVertexIndexList() => _boundary.Select(i => (uint)i).ToArray();
    public uint[] FaceIndexList() => _faces.Select(i => (uint)i).ToArray();
    internal MeshNgon Duplicate() => new MeshNgon((int[])_boundary.Clone(), (int[])_faces.Clone());
  }
}
