// Stand-in for the host SDK: Rhino.Geometry.Intersect.MeshClash, a place where two meshes come closer
// than a distance. The search (mesh-mesh proximity) is a kernel algorithm and a plain stand-in here
// that finds nothing (null).
using System.Collections.Generic;

namespace Rhino.Geometry.Intersect
{
  public class MeshClash
  {
    MeshClash() { }

    public Mesh MeshA { get; }
    public Mesh MeshB { get; }
    public Point3d ClashPoint { get; }
    public double ClashRadius { get; }

    public static MeshClash[] Search(IEnumerable<Mesh> setA, IEnumerable<Mesh> setB, double distance, int maxEventCount) => null;
    public static MeshClash[] Search(Mesh meshA, Mesh meshB, double distance, int maxEventCount) => null;
  }
}
