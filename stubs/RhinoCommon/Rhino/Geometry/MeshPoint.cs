// Stand-in for the host SDK: Rhino.Geometry.MeshPoint, a point on a mesh face with its barycentric
// parameters (four, the fourth for quads) and the triangle it lies on ('A': corners A, B, C; 'B' for
// quads: corners A, C, D).
namespace Rhino.Geometry
{
  public class MeshPoint
  {
    internal MeshPoint(Mesh mesh, int faceIndex, Point3d point, double[] t, char triangle)
    {
      Mesh = mesh;
      FaceIndex = faceIndex;
      Point = point;
      T = t;
      Triangle = triangle;
    }

    public Mesh Mesh { get; }
    public int FaceIndex { get; }
    public Point3d Point { get; }
    public double[] T { get; }
    public char Triangle { get; }
    public ComponentIndex ComponentIndex => new ComponentIndex(ComponentIndexType.MeshFace, FaceIndex);
  }
}
