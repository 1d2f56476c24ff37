// Stand-in for the host SDK: Rhino.Geometry.ConicSectionType (conic section classification).
namespace Rhino.Geometry
{
  public enum ConicSectionType
  {
    Unknown = 0
  }
}
