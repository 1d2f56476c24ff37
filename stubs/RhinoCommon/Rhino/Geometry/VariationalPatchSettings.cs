// Stand-in for the host SDK: Rhino.Geometry.VariationalPatchSettings, the settings of a variational
// patch (kept as plain values; the patch itself is a plain stand-in in Brep.CreateVariationalPatch).
namespace Rhino.Geometry
{
  public class VariationalPatchSettings
  {
    public double Tolerance { get; set; }
    public double InternalTolerance { get; set; }
    public double AngleToleranceRadians { get; set; }
    public RhinoVariationalDomain Domain { get; set; }
    public int SpanCountU { get; set; }
    public int SpanCountV { get; set; }
    public int DegreeU { get; set; }
    public int DegreeV { get; set; }
    public double Bending { get; set; }
    public double RocBending { get; set; }
    public double UVRotation { get; set; }
    public int MaxRefinements { get; set; }
    public NurbsSurface InitialSurface { get; set; }
    public bool PreserveEdges { get; set; }
  }
}
