// Stand-in for the host SDK: Rhino.Geometry.MeshThicknessMeasurement, one result of a mesh thickness
// measurement (the measurement itself is a plain stand-in in Mesh.ComputeThickness).
namespace Rhino.Geometry
{
  public class MeshThicknessMeasurement
  {
    public int VertexIndex { get; }
    public double Thickness { get; }
    public Point3d Point { get; }
    public Point3d OppositePoint { get; }
  }
}
