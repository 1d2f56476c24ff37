/*
 * Finds the first point where a ray meets any of a list of shapes, and reports that point, the
 * index of the shape, and a tangent and a perpendicular there. The ray starts at the start of a
 * line and runs along the line's direction. Process turns each non-null input into a Shape, which
 * holds a curve, mesh or brep together with its bounding box. It then passes the same ref
 * variables for distance, point, tangent and perpendicular through every Shape.Shoot call, and
 * each call overwrites them only when it finds a nearer hit.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using System.Collections.Generic;

namespace IntersectComponents.Physical
{
  [IoId("00000000-896a-40a8-9556-b1b1a8e2b14c")]
  [Author("ObleDor")]
  public sealed class RayShoot : Grasshopper2.Components.Component, IPinCushion
  {
    public RayShoot()
      : base(new Nomen("Shoot Ray", "Shoot a semi-finite ray into a collection of shapes.", "Intersect", "Intersection", 10, Rank.Normal))
    {
    }

    public RayShoot(IReader reader)
      : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      // The default ray starts at the origin and points along +Y, so it meets the default circle
      // (centre (0.5, 3), radius 2) on its near side at about y = 1.06.
      inputs.AddLine("Ray", "Ry", "Line representing the start of the semi-finite ray.", Access.Item).Set(new Line(0, 0, 0, 0, 1, 0));
      inputs.AddGeneric("Shapes", "Sh", "Shapes to hit.", Access.Twig).Set(new Circle(new Point3d(0.5, 3, 0), 2));
      inputs.AddNumber("Offset", "Of", "Offset distance at the start of the ray.", Access.Item).Set(0);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddPoint("Point", "Pt", "First intersection point along the semi-infinite ray.");
      outputs.AddInteger("Index", "Ix", "Index of the shape which was hit.");
      outputs.AddGeneric("Tangent", "Tn", "Tangent at intersection. Either a vector or a plane, depending on the kind of shape that was hit.");
      outputs.AddGeneric("Perpendicular", "Pp", "Perpendicular at intersection. Either a vector or a plane, depending on the kind of shape that was hit.");
    }

    IEnumerable<Guid> IPinCushion.SupportedPins
    {
      get
      {
        // The standard absolute tolerance pin is the only pin this component declares.
        yield return Grasshopper2.Parameters.Standard.AbsoluteTolerancePin.Id;
      }
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Line line);
      access.VerifyNonZeroVector(line.Direction, "ray tangent");

      access.GetITwig(1, out var obs);
      if (access.GetItem(2, out double offset))
      {
        // Both ends slide along the unit direction, so the ray keeps its length and direction. For
        // example, an offset of 2 on (0,0,0)-(0,1,0) gives (0,2,0)-(0,3,0), and a negative offset
        // moves the start backwards.
        var moved = line.UnitTangent * offset;
        line = new Line(line.From + moved, line.To + moved);
      }

      access.GetTolerance(out double tolerance);
      access.RectifyNonNegative(ref tolerance, "tolerance");

      // Convert suitable input geometry into shootable shapes.
      var shapes = new List<Shape>(obs.LeafCount);
      for (int i = 0; i < obs.LeafCount; i++)
      {
        // Null leaves are skipped without a warning, but i still counts them, so Index always
        // refers to the position in the input twig.
        if (obs.NullAt(i))
          continue;

        var check = new Shape(i, obs.ItemAt(i)!);
        if (check.Geometry != null)
          shapes.Add(check);
        else
          access.AddWarning("Invalid Shape", $"The value at index '{i}' could not be converted into a shootable shape.");
      }

      // Shoot through all shapes.
      Shape? hit = null;
      // Starting at infinity means the first forward hit found is accepted; each accepted hit
      // lowers this to its distance from the ray start, and later shapes must beat it.
      var radius = double.PositiveInfinity;
      var point = Point3d.Unset;
      object tangent = null;
      object perpendicular = null;
      foreach (var shape in shapes)
      {
        // Cancellation is checked once per shape, so a long list of shapes can be stopped between
        // intersections.
        access.Solution.Token.ThrowIfCancellationRequested();

        // A true result marks this shape as the current nearest hit, so after the loop hit is the
        // last shape that improved on the shared distance.
        if (shape.Shoot(line, tolerance, ref radius, ref point, ref tangent!, ref perpendicular!))
          hit = shape;
      }

      // Deal with output (check for null so that the component shows no error).
      if (hit != null)
      {
        // Point and Index carry the ray's metadata merged with the metadata of the leaf that was
        // hit.
        var meta = MetaData.Merge(MergeBehaviour.Keep, access.GetMeta(0), obs.MetaAt(hit.Index));
        // A vector has no position of its own, so vector outputs get an extra anchor at the hit
        // point; plane outputs already carry their origin and get only the merged metadata.
        var tgPerpMeta = MetaData.Empty.Add(StandardNames.Display.Anchor, point);

        access.SetPear(0, Garden.Pear(point, meta));
        access.SetPear(1, Garden.Pear(hit.Index, meta));

        // Output, dealt differently for planes and vectors.
        switch (tangent)
        {
          case Vector3d tgV:
            access.SetPear(2, Garden.Pear(tgV, tgPerpMeta.Merge(meta, MergeBehaviour.Keep)));
            break;
          case Plane tgP:
            access.SetPear(2, Garden.Pear(tgP, meta));
            break;
          default:
            access.AddWarning("Invalid Tangent", "The tangent at the ray hit is neither a vector nor a plane.");
            break;
        }

        switch (perpendicular)
        {
          case Vector3d perpendicularV:
            access.SetPear(3, Garden.Pear(perpendicularV, tgPerpMeta.Merge(meta, MergeBehaviour.Keep)));
            break;
          case Plane perpendicularP:
            access.SetPear(3, Garden.Pear(perpendicularP, meta));
            break;
          default:
            access.AddWarning("Invalid Perpendicular", "The perpendicular at the ray hit is neither a vector nor a plane.");
            break;
        }
      }
    }

    /// <summary>
    /// Wraps one input value as a Curve, Mesh or Brep, the three kinds Shoot can intersect,
    /// together with the bounds used for cheap rejection. Geometry stays null for anything else,
    /// and Process warns about it.
    /// </summary>
    private sealed class Shape
    {
      /// <summary>
      /// Position in the input twig, used for the Index output and for looking up the leaf's
      /// metadata.
      /// </summary>
      public readonly int Index;

      public readonly object Geometry;

      public readonly BoundingBox Bounds;

      public Shape(int index, object geometry)
      {
        Index = index;

        switch (geometry)
        {
          case Curve curve:
            Geometry = curve;
            Bounds = curve.GetBoundingBox(true);
            break;
          case Line l:
            // Line, polyline, rectangle, circle and arc structs are wrapped in curve objects so
            // that one curve path handles them all.
            Geometry = new LineCurve(l);
            Bounds = l.BoundingBox;
            break;
          case Polyline pl:
            Geometry = new PolylineCurve(pl);
            Bounds = pl.BoundingBox;
            break;
          case Rectangle3d r3d:
            Geometry = new PolylineCurve(r3d.ToPolyline());
            Bounds = r3d.BoundingBox;
            break;
          case Circle c:
            Geometry = new ArcCurve(c);
            Bounds = c.BoundingBox;
            break;
          case Arc a:
            Geometry = new ArcCurve(a);
            Bounds = a.BoundingBox();
            break;
          case Brep brep:
            Geometry = brep;
            Bounds = brep.GetBoundingBox(true);
            break;
          case Box b:
            // A box becomes a mesh with one face per side, so it is shot with the mesh path rather
            // than the brep path.
            Geometry = Mesh.CreateFromBox(b, 1, 1, 1);
            Bounds = b.BoundingBox;
            break;
          case Surface s:
            Geometry = s.ToBrep();
            Bounds = s.GetBoundingBox(true);
            break;
          case SubD s:
            Geometry = Mesh.CreateFromSubD(s);
            Bounds = s.GetBoundingBox(true);
            break;
          case Mesh mesh:
            Geometry = mesh;
            Bounds = mesh.GetBoundingBox(true);
            break;
          default:
            // Any other type is tried first as a curve and then as a brep through the standard
            // brokers; if both fail, Geometry stays null.
            if (Grasshopper2.Parameters.Standard.CurveBroker.ToRhinoCurve(geometry) is Curve broker)
            {
              Geometry = broker;
              Bounds = broker.GetBoundingBox(true);
            }
            else if (Grasshopper2.Parameters.Standard.SurfaceBroker.ToBrep(geometry) is Brep brokerBrep)
            {
              Geometry = brokerBrep;
              Bounds = brokerBrep.GetBoundingBox(true);
            }
            break;
        }
      }

      /// <summary>
      /// The cheap bounding-box rejections run before the exact intersection. The ref results
      /// change only when the exact shot finds a hit nearer than radius.
      /// </summary>
      public bool Shoot(Line ray, double tolerance, ref double radius, ref Point3d point, ref object tangent, ref object perpendicular)
      {
        // First, compare bounding box distance. This prevents shooting shapes
        // which bounding box is farer away than the current closest match.
        var check = Bounds.ClosestPoint(ray.From);
        if (check.DistanceTo(ray.From) > radius)
          return false;

        // Shooting rejection. The shape is too far away from the ray.
        if (!Intersection.LineBox(ray, Bounds, 10 * tolerance, out var interval))
          return false;

        // Shooting check rejection. The ray runs away from the box.
        if (interval.Max < 0)
          return false;

        // Shoot into actual geometry of non-null shapes.
        switch (Geometry)
        {
          case Curve curve:
            return Shoot(curve, ray, tolerance, ref radius, ref point, ref tangent, ref perpendicular);

          case Mesh mesh:
            return Shoot(mesh, ray, tolerance, ref radius, ref point, ref tangent, ref perpendicular);

          case Brep brep:
            return Shoot(brep, ray, tolerance, ref radius, ref point, ref tangent, ref perpendicular);
        }

        // Shapes whose Geometry is null end here without a hit.
        return false;
      }

      private bool Shoot(Curve curve, Line ray, double tolerance, ref double radius, ref Point3d point, ref object tangent, ref object perpendicular)
      {
        // ParameterA lies on the curve and ParameterB on the line, scaled so that 1 is the end of
        // the ray line.
        var cx = Intersection.CurveLine(curve, ray, tolerance, tolerance);
        if (cx.Count == 0)
          return false;

        // We have at least one intersection. Find the closest in the shape of interest.
        var hit = false;
        var resultParameter = double.PositiveInfinity;
        foreach (var inx in cx)
        {
          // The B parameter indicates whether the hit was on the ray; hits on the backside of the ray have a negative value.
          if (inx.ParameterB < 0)
            continue;

          // This intersection was behind another one, skip it.
          if (inx.ParameterB > resultParameter)
            continue;

          // For this shape, we might still not have intersected the closest (checked also further down).
          var distance = inx.PointA.DistanceTo(ray.From);

          // resultParameter is lowered even when this hit loses to an earlier shape, so events
          // further along the ray are skipped either way.
          resultParameter = inx.ParameterB;
          // An equal distance is not an improvement, so on a tie the earlier shape keeps the hit.
          if (distance >= radius)
            continue;

          hit = true;
          radius = distance;
          point = inx.PointA;
          tangent = curve.TangentAt(inx.ParameterA);

          // When the curve gives no perpendicular frame, a plane whose normal is the tangent is
          // used instead, so curve hits always output a vector tangent and a plane perpendicular.
          if (curve.PerpendicularFrameAt(inx.ParameterA, out var frame))
            perpendicular = frame;
          else
            perpendicular = new Plane(inx.PointA, (Vector3d) tangent);
        }

        return hit;
      }

      private bool Shoot(Brep brep, Line ray, double tolerance, ref double radius, ref Point3d point, ref object tangent, ref object perpendicular)
      {
        // Extend the ray so that it is (surely) long enough to hit the brep.
        var checkParam = double.NegativeInfinity;
        // Projecting the eight corners onto the ray line and keeping the largest parameter tells
        // how far along the ray the box reaches.
        foreach (var bbCorner in Bounds.GetCorners())
          checkParam = Math.Max(checkParam, ray.ClosestParameter(bbCorner));

        // If every corner projects behind the start, the whole brep lies behind the ray.
        if (checkParam < 0)
          return false;

        // Going 1% past the farthest corner turns the semi-infinite ray into a finite segment that
        // spans the box. For example, a unit ray along X with its farthest corner at x = 10 gives
        // checkParam 10 and a segment ending at x = 10.1.
        var shootLine = new LineCurve(new Line(ray.From, ray.PointAt(1.01 * checkParam)));
        if (!Intersection.CurveBrep(shootLine, brep, tolerance, 0.001, out var events))
          return false;

        var hit = false;

        // Check which is closest.
        var eventMin = double.PositiveInfinity;
        foreach (var inx in events)
        {
          // This intersection was behind another one, skip it.
          if (inx > eventMin)
            continue;

          eventMin = inx;
          // events are parameters on shootLine, so the point is evaluated on that curve rather
          // than on ray.
          var p = shootLine.PointAt(inx);
          var pDistance = p.DistanceTo(ray.From);

          if (pDistance >= radius)
            continue;

          // The ClosestPoint between the intersection and the brep is not guaranteed to be the same as the ray intersection.
          // However, we need to fetch surface parameters and return these for parallel output.
          if (!brep.ClosestPoint(p, out var closestPoint, out var closestCompInx, out double u, out double v, 10 * tolerance, out _))
            continue;

          hit = true;
          point = p;
          radius = pDistance;

          if (closestCompInx.ComponentIndexType != ComponentIndexType.BrepFace)
            return false;

          var face = brep.Faces[closestCompInx.Index];
          Vector3d tgU = default, tgV = default;
          face.EvaluateUvDirections(new Point2d(u, v), out tgU, out tgV);
          // For brep hits the tangent is a plane spanned by the face's u and v directions at the
          // surface point, and the perpendicular is the face normal as a vector, the reverse of
          // the curve case.
          perpendicular = face.NormalAt(u, v);
          tangent = new Plane(face.PointAt(u, v), tgU, tgV);
        }

        return hit;
      }

      private bool Shoot(Mesh mesh, Line line, double tolerance, ref double radius, ref Point3d point, ref object tangent, ref object perpendicular)
      {
        // Ray3d uses the full direction vector, so the parameter MeshRay returns counts multiples
        // of the line length and is negative when the mesh is missed.
        var ray = new Ray3d(line.From, line.Direction);
        var res = Intersection.MeshRay(mesh, ray, out var inx);
        if (res < 0)
          return false;

        // At this point we have a ray hit somewhere along the mesh.
        var pMesh = ray.PointAt(res);
        var pMeshDist = pMesh.DistanceTo(ray.Position);
        if (pMeshDist >= radius)
          return false;

        radius = pMeshDist;

        point = pMesh;
        // Only the first face in inx is used, and the plane runs through its first three vertices;
        // for a quad the fourth vertex is ignored. The plane is moved to the hit point, giving a
        // plane tangent and its normal as the perpendicular.
        var meshFace = mesh.Faces[inx[0]];
        var mvA = mesh.Vertices.Point3dAt(meshFace[0]);
        var mvB = mesh.Vertices.Point3dAt(meshFace[1]);
        var mvC = mesh.Vertices.Point3dAt(meshFace[2]);
        var plane = new Plane(mvA, mvB, mvC)
        {
          Origin = pMesh
        };

        tangent = plane;
        perpendicular = plane.Normal;

        return true;
      }
    }
  }
}
