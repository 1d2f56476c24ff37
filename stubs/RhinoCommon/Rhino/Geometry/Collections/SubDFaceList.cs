// Stand-in for the host SDK: Rhino.Geometry.Collections.SubDFaceList, the control net faces of a SubD.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry.Collections
{
  public class SubDFaceList : IEnumerable<SubDFace>
  {
    readonly SubD _subd;
    internal SubDFaceList(SubD subd) { _subd = subd; }

    public int Count => _subd._faces.Count;
    public SubDFace Find(int id) => _subd._faces.FirstOrDefault(x => x.Id == (uint)id);
    public SubDFace Find(uint id) => _subd._faces.FirstOrDefault(x => x.Id == id);
    public SubDFace First => _subd._faces.FirstOrDefault();
    public IEnumerator<SubDFace> GetEnumerator() => _subd._faces.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
