using System;
using Rhino.Geometry;

namespace RhinoCodePlatform.PriviZa.Projects.Plugin.Legacy
{
  /// <summary>
  /// An object of a component's document: its id and geometry.
  /// </summary>
  public sealed class ProxyRhinoObject
  {
    public ProxyRhinoObject(GeometryBase geometry)
    {
      Geometry = geometry;
    }

    public Guid Id { get; } = Guid.NewGuid();

    public GeometryBase Geometry { get; set; }
  }
}
