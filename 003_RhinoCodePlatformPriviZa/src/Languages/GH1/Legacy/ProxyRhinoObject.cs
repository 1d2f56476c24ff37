using System;
using Rhino.Geometry;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Legacy;

/// <summary>
/// An object of a proxy document: its id and geometry.
/// </summary>
public sealed class ProxyRhinoObject
{
  public ProxyRhinoObject(GeometryBase geometry) => Geometry = geometry;

  public Guid Id { get; } = Guid.NewGuid();

  public GeometryBase Geometry { get; }

  /// <summary>The geometry as a component output takes it.</summary>
  public object GhGeometry => Geometry;
}
