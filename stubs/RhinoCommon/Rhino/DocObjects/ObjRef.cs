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

    /// <summary>A reference to a part (a segment, an edge, ...) of a document object.</summary>
    public ObjRef(RhinoDoc doc, Guid id, ComponentIndex ci) : this(doc, id) { GeometryComponentIndex = ci; }

    /// <summary>An empty reference.</summary>
    public ObjRef() : this((RhinoObject)null) { }

    public Guid ObjectId { get; }
    public uint RuntimeSerialNumber => Object()?.RuntimeSerialNumber ?? 0;
    public ComponentIndex GeometryComponentIndex { get; } = ComponentIndex.Unset;
    public RhinoDoc Document => m_object?.Document;

    public RhinoObject Object() => m_object?.Document?.Objects.Find(ObjectId) ?? m_object;
    public GeometryBase Geometry() => Object()?.Geometry;
    public Curve Curve() => Geometry() as Curve;

    /// <summary>The curve and the parameter where it was picked; references here are never made by picking, so the parameter is unset.</summary>
    public Curve CurveParameter(out double parameter)
    {
      parameter = RhinoMath.UnsetValue;
      return Curve();
    }
    public Mesh Mesh() => Geometry() as Mesh;
    public Brep Brep() => Geometry() as Brep;
    public BrepEdge Edge() =>
      GeometryComponentIndex.ComponentIndexType == ComponentIndexType.BrepEdge && Brep() is Brep brep &&
      GeometryComponentIndex.Index >= 0 && GeometryComponentIndex.Index < brep.Edges.Count
        ? brep.Edges[GeometryComponentIndex.Index] : Geometry() as BrepEdge;
    public BrepFace Face() =>
      GeometryComponentIndex.ComponentIndexType == ComponentIndexType.BrepFace && Brep() is Brep brep &&
      GeometryComponentIndex.Index >= 0 && GeometryComponentIndex.Index < brep.Faces.Count
        ? brep.Faces[GeometryComponentIndex.Index] : Geometry() as BrepFace;
    public PointCloud PointCloud() => Geometry() as PointCloud;
    public SubD SubD() => Geometry() as SubD;
    public Point Point() => Geometry() as Point;
    public TextDot TextDot() => Geometry() as TextDot;

    public void Dispose() { }
  }
}
