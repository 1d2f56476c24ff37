/*
 * Produces a vector field of normals for one shape (a plane, sphere, brep, mesh or curve), each
 * scaled by a falloff of the distance from the query point to the closest point on the shape. The
 * constructor and the reader both resolve the shape to a ShapeType and a closure, and VectorAt
 * just invokes that closure. Storage writes the falloff, then the type as an integer, then the
 * shape in a form chosen by that type.
 */
using System;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Functions;
using GrasshopperIO;
using Rhino.Geometry;
using Grasshopper2.Extensions;

namespace Grasshopper2.Types.Fields.Standard
{
  [IoId("00000000-5372-43f1-b08a-40df838e6ece")]
  public class NormalField : VectorField
  {
    private readonly object _shape;
    private readonly ShapeType _type;
    private readonly Func<Point3d, Vector3d> _method;
    private readonly Function _falloff;

    public NormalField(Function falloff, object shape)
    {
      // A shape that a curve assistant recognises is converted to a Rhino curve when the
      // conversion works; otherwise the object is kept as given.
      _shape = shape ?? throw new ArgumentNullException(nameof(shape));
      var c = TypeAssistantServer.FindCurveAssistant(shape);
      if (c != null)
        if (c.ConvertToRhinoCurve(shape) is { } converted)
          _shape = converted;

      // A null falloff becomes the Function that the number 1 converts to.
      _falloff = falloff ?? 1;
      AssignTypeAndMethod(_shape, _falloff, out _type, out _method);
    }

    /// <summary>
    /// Tests the shape against each supported type in turn and captures it, together with the
    /// falloff, in the returned method. Any other type throws an error that names the type.
    /// </summary>
    private static void AssignTypeAndMethod(object shape, Function falloff, out ShapeType type,
      out Func<Point3d, Vector3d> method)
    {
      type = ShapeType.Curve;
      method = null;

      if (shape is Plane plane)
      {
        type = ShapeType.Plane;
        method = p => PlaneNormal(p, plane, falloff);
      }
      else if (shape is Sphere sphere)
      {
        type = ShapeType.Sphere;
        method = p => SphereNormal(p, sphere, falloff);
      }
      else if (shape is Brep brep)
      {
        type = ShapeType.Brep;
        method = p => BrepNormal(p, brep, falloff);
      }
      else if (shape is Mesh mesh)
      {
        type = ShapeType.Mesh;
        method = p => MeshNormal(p, mesh, falloff);
      }
      else if (shape is Curve curve)
      {
        type = ShapeType.Curve;
        method = p => CurveNormal(p, curve, falloff);
      }
      else
        throw new ArgumentException(
          "Unrecognised field shape type: " + Naming.Format(shape.GetType(), Prose.GrammarNumber.Singular,
            Prose.GrammarArticle.None, Prose.GrammarCasing.Lower));
    }

    private static Vector3d CurveNormal(Point3d point, Curve curve, Function falloff)
    {
      // The normal is the X axis of the perpendicular frame at the closest parameter, scaled by
      // the falloff of the distance. If the closest point or the frame cannot be found, the Y axis
      // is returned without scaling.
      if (curve.ClosestPoint(point, out var t))
      {
        var pct = curve.PointAt(t);
        var dist = pct.DistanceTo(point);
        var scale = falloff.Y(dist);

        if (curve.PerpendicularFrameAt(t, out var frame))
          return scale * frame.XAxis;
      }

      return Vector3d.YAxis;
    }

    private static Vector3d PlaneNormal(Point3d point, Plane plane, Function falloff)
    {
      // The distance is taken as an absolute value, so points on both sides of the plane get the
      // same strength along the plane's Z axis.
      var z = Math.Abs(plane.DistanceTo(point));
      return plane.ZAxis * falloff.Y(z);
    }

    private static Vector3d SphereNormal(Point3d point, Sphere sphere, Function falloff)
    {
      // If no closest parameter is found, the result is zero.
      if (!sphere.ClosestParameter(point, out var u, out var v))
        return Vector3d.Zero;

      var dist = sphere.PointAt(u, v).DistanceTo(point);
      return sphere.NormalAt(u, v) * falloff.Y(dist);
    }

    private static Vector3d BrepNormal(Point3d point, Brep brep, Function falloff)
    {
      // An infinite maximum distance lets any point find its closest point on the brep; if the
      // search fails, the result is zero.
      if (!brep.ClosestPoint(point, out var pct, out _, out _, out _, double.PositiveInfinity,
        out var normal))
        return Vector3d.Zero;

      var dist = pct.DistanceTo(point);
      return normal * falloff.Y(dist);
    }

    private static Vector3d MeshNormal(Point3d point, Mesh mesh, Function falloff)
    {
      // The mesh closest-point search also yields the normal at that point, and it is run without
      // a distance limit.
      mesh.ClosestPoint(point, out var pct, out var normal, double.PositiveInfinity);
      var dist = pct.DistanceTo(point);
      return normal * falloff.Y(dist);
    }

    #region IO

    public NormalField(IReader reader)
    {
      _falloff = reader.Storable<Function>("Falloff");
      var name1 = "Type";
      var name2 = "Shape";

      // The type integer decides how the shape is read; an unknown value throws.
      var type = (ShapeType) reader.Integer32(name1);
      switch (type)
      {
        case ShapeType.Plane:
          _shape = reader.Plane(name2);
          break;
        case ShapeType.Sphere:
          _shape = reader.Sphere(name2);
          break;
        case ShapeType.Brep:
          _shape = (Brep) reader.CommonObject(name2);
          break;
        case ShapeType.Mesh:
          _shape = (Mesh) reader.CommonObject(name2);
          break;
        case ShapeType.Curve:
          _shape = (Curve) reader.CommonObject(name2);
          break;
        default:
          throw new ArgumentException($"Unrecognised shape type: {type}");
      }

      AssignTypeAndMethod(_shape, _falloff, out _type, out _method);
    }

    public override void Store(IWriter writer)
    {
      writer.Storable("Falloff", _falloff);

      var name1 = "Type";
      var name2 = "Shape";

      // The type is written before the shape so the reader knows how to read the shape back.
      writer.Integer32(name1, (int) _type);

      switch (_type)
      {
        case ShapeType.Plane:
          writer.Plane(name2, (Plane) _shape);
          break;
        case ShapeType.Sphere:
          writer.Sphere(name2, (Sphere) _shape);
          break;
        case ShapeType.Brep:
          writer.CommonObject(name2, (Brep) _shape);
          break;
        case ShapeType.Mesh:
          writer.CommonObject(name2, (Mesh) _shape);
          break;
        case ShapeType.Curve:
          writer.CommonObject(name2, (Curve) _shape);
          break;
        default:
          throw new ArgumentException($"Unrecognised shape type: {_type}");
      }
    }

    #endregion

    public override string Name => "Normal Flow";

    public override Vector3d VectorAt(Point3d point) => _method.Invoke(point);

    /// <summary>
    /// Members are stored as integers, so reordering or inserting them changes how existing data is
    /// read.
    /// </summary>
    private enum ShapeType
    {
      Curve,
      Plane,
      Sphere,
      Brep,
      Mesh
    }
  }
}
