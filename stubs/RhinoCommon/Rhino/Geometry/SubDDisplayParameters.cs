// Stand-in for the host SDK: Rhino.Geometry.SubDDisplayParameters, the density of a SubD's display
// mesh (kept as a plain value; SubD meshing itself is a plain stand-in in Mesh).
namespace Rhino.Geometry
{
  public class SubDDisplayParameters
  {
    readonly uint _displayDensity;

    SubDDisplayParameters(uint displayDensity) { _displayDensity = displayDensity; }

    public static SubDDisplayParameters CreateFromAbsoluteDisplayDensity(uint absoluteDisplayDensity) => new SubDDisplayParameters(absoluteDisplayDensity);
    public static SubDDisplayParameters Fine() => new SubDDisplayParameters(5);
    public uint DisplayDensity(SubD subd) => _displayDensity;
  }
}
