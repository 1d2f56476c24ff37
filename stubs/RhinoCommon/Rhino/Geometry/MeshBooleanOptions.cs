// Stand-in for the host SDK: Rhino.Geometry.MeshBooleanOptions, the settings of mesh booleans (the
// booleans themselves are a plain stand-in in Mesh).
namespace Rhino.Geometry
{
  public class MeshBooleanOptions
  {
    public MeshBooleanOptions() { }
    public double Tolerance { get; set; }
    public System.Threading.CancellationToken CancellationToken { get; set; }
  }
}
