// Stand-in for the host SDK: Rhino.DocObjects.ObjRef, a reference to a document object (or a part of it).
using System;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
  public class ObjRef : IDisposable
  {
    readonly RhinoObject m_object;

    public ObjRef(RhinoObject rhinoObject)
    {
      m_object = rhinoObject;
      ObjectId = rhinoObject?.Id ?? Guid.Empty;
    }

    public ObjRef(RhinoDoc doc, Guid id) : this(doc?.Objects.Find(id)) { ObjectId = id; }

    public Guid ObjectId { get; }
    public RhinoDoc Document => m_object?.Document;

    public RhinoObject Object() => m_object?.Document?.Objects.Find(ObjectId) ?? m_object;
    public GeometryBase Geometry() => Object()?.Geometry;
    public Curve Curve() => Geometry() as Curve;
    public Mesh Mesh() => Geometry() as Mesh;
    public Brep Brep() => Geometry() as Brep;
    public SubD SubD() => Geometry() as SubD;
    public Point Point() => Geometry() as Point;
    public TextDot TextDot() => Geometry() as TextDot;

    public void Dispose() { }
  }
}
