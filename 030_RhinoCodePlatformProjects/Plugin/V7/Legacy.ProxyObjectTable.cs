using System;
using System.Collections;
using System.Collections.Generic;
using Rhino.Geometry;

namespace RhinoCodePlatform.PriviZa.Projects.Plugin.Legacy
{
  /// <summary>
  /// The objects of a component's document: geometry added by the script, known by the ids it was given.
  /// </summary>
  public sealed class ProxyObjectTable : IEnumerable<ProxyRhinoObject>
  {
    readonly Dictionary<Guid, ProxyRhinoObject> m_objects = new Dictionary<Guid, ProxyRhinoObject>();

    public Guid Add(object item)
    {
      var geometry = item as GeometryBase;
      if (geometry == null)
        throw new NotSupportedInGHException();
      var obj = new ProxyRhinoObject(geometry);
      m_objects.Add(obj.Id, obj);
      return obj.Id;
    }

    public Guid AddPoint(Point3d point) => Add(new Point(point));

    public Guid AddLine(Point3d from, Point3d to) => Add(new LineCurve(from, to));

    public Guid AddCurve(Curve curve) => Add(curve);

    public Guid AddMesh(Mesh mesh) => Add(mesh);

    public Guid AddBrep(Brep brep) => Add(brep);

    public ProxyRhinoObject Find(Guid id) => m_objects.TryGetValue(id, out var obj) ? obj : null;

    public bool Delete(Guid id) => m_objects.Remove(id);

    /// <summary>
    /// The geometry of the object whose id <paramref name="value"/> is; any other value as it is.
    /// </summary>
    public object Resolve(object value) => value is Guid id && Find(id) is ProxyRhinoObject obj ? obj.Geometry : value;

    public IEnumerator<ProxyRhinoObject> GetEnumerator() => m_objects.Values.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
