// Stand-in for the host SDK: Rhino.Geometry.VariationalPatchResult, how well a variational patch met its
// constraints (the patch itself is a plain stand-in in Brep.CreateVariationalPatch, which gives none).
namespace Rhino.Geometry
{
  public class VariationalPatchResult
  {
    public bool G0 { get; }
    public bool G0Int { get; }
    public bool G1 { get; }
    public bool G2 { get; }
    public string Warning { get; }
    public string Error { get; }
  }
}
