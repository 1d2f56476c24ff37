using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Legacy;

/// <summary>
/// The objects of a proxy document: the geometry a script added, known by the ids it was given.
/// </summary>
public sealed class ProxyObjectTable
{
  readonly Dictionary<Guid, ProxyRhinoObject> _objects = new Dictionary<Guid, ProxyRhinoObject>();

  /// <summary>Adds geometry of any kind; the id it is known by.</summary>
  public Guid __InternalAdd(GeometryBase geometry)
  {
    var obj = new ProxyRhinoObject(geometry);
    _objects.Add(obj.Id, obj);
    return obj.Id;
  }

  public Guid AddPoint(Point3d point) => __InternalAdd(new Point(point));

  /// <summary>The geometry of the objects, in the order they were added.</summary>
  public IEnumerable<GeometryBase> Geometries => _objects.Values.Select(o => o.Geometry).ToArray();

  public ProxyRhinoObject Find(Guid id) => _objects.TryGetValue(id, out var obj) ? obj : null;

  public void Clear() => _objects.Clear();
}
