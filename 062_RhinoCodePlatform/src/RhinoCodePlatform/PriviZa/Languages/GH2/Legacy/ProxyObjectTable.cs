using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace RhinoCodePlatform.PriviZa.Languages.GH2.Legacy
{
  /// <summary>
  /// The objects of a proxy document: the geometry a script added, known by the ids it was given.
  /// </summary>
  public sealed class ProxyObjectTable
  {
    readonly Dictionary<Guid, GeometryBase> _objects = new Dictionary<Guid, GeometryBase>();

    /// <summary>Adds geometry of any kind; returns the id it is known by.</summary>
    public Guid __InternalAdd(GeometryBase geometry)
    {
      var id = Guid.NewGuid();
      _objects.Add(id, geometry);
      return id;
    }

    public Guid AddPoint(Point3d point) => __InternalAdd(new Point(point));

    public IEnumerable<GeometryBase> Geometries => _objects.Values.ToArray();

    public bool Contains(Guid id) => _objects.ContainsKey(id);

    public GeometryBase FindGeometry(Guid id) => _objects.TryGetValue(id, out var geometry) ? geometry : null;

    public void Clear() => _objects.Clear();
  }
}
