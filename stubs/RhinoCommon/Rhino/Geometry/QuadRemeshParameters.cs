// Stand-in for the host SDK: Rhino.Geometry.QuadRemeshParameters, the settings of quad remeshing (the
// remeshing itself is a plain stand-in in Mesh).
namespace Rhino.Geometry
{
  public class QuadRemeshParameters
  {
    public QuadRemeshParameters() { }
    public int TargetQuadCount { get; set; } = 2000;
    public double TargetEdgeLength { get; set; }
    public bool AdaptiveQuadCount { get; set; } = true;
    public double AdaptiveSize { get; set; } = 50;
    public bool DetectHardEdges { get; set; } = true;
    public int GuideCurveInfluence { get; set; }
    public int PreserveMeshArrayEdgesMode { get; set; }
    public QuadRemeshSymmetryAxis SymmetryAxis { get; set; }
  }
}
