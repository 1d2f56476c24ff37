// Stand-in for the host SDK: Rhino.Input.Custom.GetObjectGeometryFilter, a custom test of what GetObject may pick.
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Input.Custom
{
  public delegate bool GetObjectGeometryFilter(RhinoObject rhObject, GeometryBase geometry, ComponentIndex componentIndex);
}
