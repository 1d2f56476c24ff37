// Stand-in for the host SDK: Rhino.Geometry.ShrinkWrapParameters, the settings of shrink wrapping (the
// wrapping itself is a plain stand-in in Mesh).
namespace Rhino.Geometry
{
  public class ShrinkWrapParameters
  {
    public ShrinkWrapParameters() { }
    public bool FillHolesInInputObjects { get; set; }
    public bool InflateVerticesAndPoints { get; set; }
    public double Offset { get; set; }
    public int PolygonOptimization { get; set; }
    public int SmoothingIterations { get; set; }
    public double TargetEdgeLength { get; set; }
    public bool PreserveColors { get; set; }
  }
}
