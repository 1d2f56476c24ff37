/*
 * Classifies a shape against a closed surface as Inside, Outside or Crossing, using the absolute
 * tolerance. A valid Sphere or Box paired with a point or plane takes an exact shortcut. Otherwise
 * the surface becomes a Brep that must be valid and solid, and the shape is dispatched by type:
 * point, plane, curve, Brep or mesh. The curve, Brep and mesh tests first reject shapes whose
 * bounding box is separate from the solid's. Next they look for intersections. Only when none
 * exist do they decide containment from one sample point.
 */
namespace IntersectComponents.Regional;

[Author("EvvaLia")]
[IoId("00000000-7c4e-4b91-a83d-6f2e91d40a17")]
public sealed class ShapeInSurface : Component, IPinCushion
{
  public ShapeInSurface()
    : base(
      new Nomen(
        "Shape In Surface",
        "Determine whether a shape is contained inside a closed surface.",
        "Intersect",
        "Relation",
        3,
        Rank.Important))
  {
  }

  public ShapeInSurface(IReader reader)
    : base(reader)
  {
  }

  protected override void AddInputs(InputAdder inputs)
  {
    Sphere sphere = new(new Point3d(0, 0, 0), 1);
    inputs.AddSurface("Surface", "Sf", "Closed surface for inside/outside testing.")
      .Set([sphere]);

    Circle curve = new(new Point3d(1, 0, 0), 0.75);
    inputs.AddGeneric("Shape", "Sh", "Shape for inside/outside testing.")
      .Set([curve]);
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddEnum<Relation>("Relationship", "Rl", "Relationship of shape to surface.");
  }

  IEnumerable<Guid> IPinCushion.SupportedPins
  {
    get
    {
      // This pin is the source of the tolerance that Process reads through GetTolerance.
      yield return AbsoluteTolerancePin.Id;
    }
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out object? surface);
    access.GetItem(1, out object? shape);
    access.GetTolerance(out double tolerance);

    // The shortcuts cover only points and planes. Any other shape, or an invalid primitive, falls
    // through to the general Brep path.
    if (surface is Sphere sphere && sphere.IsValid)
    {
      if (shape is Point3d pt)
      {
        access.SetItem(0, SpherePoint(sphere, pt, tolerance));
        return;
      }

      if (shape is Plane pl)
      {
        access.SetItem(0, SpherePlane(sphere, pl, tolerance));
        return;
      }
    }

    if (surface is Box box && box.IsValid)
    {
      if (shape is Point3d pt)
      {
        access.SetItem(0, BoxPoint(box, pt, tolerance));
        return;
      }

      if (shape is Plane pl)
      {
        access.SetItem(0, BoxPlane(box, pl, tolerance));
        return;
      }
    }

    Brep? surf = SurfaceBroker.ToBrep(surface);
    if (surf is null || !surf.IsValid)
    {
      access.AddError("Invalid Surface", "Surface could not be converted into Rhino compliant geometry.");
      access.SetItem(0, Relation.None);
      return;
    }

    if (!surf.IsSolid)
    {
      access.AddError("Open Surface", "Surface must be a closed solid for inside/outside testing.");
      access.SetItem(0, Relation.None);
      return;
    }

    // This bounding box uses the fast, non-accurate option and is computed once. The point, curve,
    // Brep and mesh tests share it for early rejection.
    BoundingBox bbox = surf.GetBoundingBox(false);

    if (shape is Point3d point)
    {
      access.SetItem(0, BrepPoint(surf, bbox, point, tolerance));
    }
    else if (shape is Plane plane)
    {
      access.SetItem(0, BrepPlane(surf, plane, tolerance));
    }
    else if (CurveBroker.ToRhinoCurve(shape) is { } curve)
    {
      access.SetItem(0, BrepCurve(surf, bbox, curve, tolerance));
    }
    else if (SurfaceBroker.ToBrep(shape) is { IsValid: true } brep)
    {
      access.SetItem(0, BrepBrep(surf, bbox, brep, tolerance));
    }
    else if (shape is Mesh mesh)
    {
      access.SetItem(0, BrepMesh(surf, bbox, mesh, tolerance));
    }
    else
    {
      access.AddError("Unsupported Shape", "This type of geometry is not supported.");
      access.SetItem(0, -1);
    }
  }

  /// <summary>
  /// A point within tolerance of the shell counts as Crossing. For example, with radius 1 and
  /// tolerance 0.01, distance 1.005 gives Crossing, 1.02 gives Outside and 0.5 gives Inside.
  /// </summary>
  private static Relation SpherePoint(Sphere sphere, Point3d pt, double tolerance)
  {
    double distance = pt.DistanceTo(sphere.Center);
    double diff = Math.Abs(distance - sphere.Radius);
    if (diff <= tolerance)
    {
      return Relation.Crossing;
    }

    if (distance >= sphere.Radius)
    {
      return Relation.Outside;
    }

    return Relation.Inside;
  }

  /// <summary>
  /// A plane is never Inside a sphere. It is Outside only when the centre lies more than radius
  /// plus tolerance from it.
  /// </summary>
  private static Relation SpherePlane(Sphere sphere, Plane pl, double tolerance)
  {
    double distance = Math.Abs(pl.DistanceTo(sphere.Center));
    if (distance > sphere.Radius + tolerance)
    {
      return Relation.Outside;
    }

    return Relation.Crossing;
  }

  private static Relation BoxPoint(Box box, Point3d pt, double tolerance)
  {
    // Box is a struct, so inflating these copies leaves the input box unchanged. Points beyond the
    // grown box are Outside, points between the grown and shrunk boxes are Crossing, and the rest
    // are Inside.
    Box outer = box;
    outer.Inflate(tolerance);
    if (!outer.Contains(pt))
    {
      return Relation.Outside;
    }

    Box inner = box;
    inner.Inflate(-tolerance);
    if (!inner.Contains(pt))
    {
      return Relation.Crossing;
    }

    return Relation.Inside;
  }

  private static Relation BoxPlane(Box box, Plane pl, double tolerance)
  {
    bool plus = false;
    bool minus = false;
    // A corner within tolerance of the plane sets both flags. Crossing is returned once corners
    // touch or straddle the plane. Outside means every corner is more than tolerance to one side.
    foreach (Point3d corner in box.GetCorners())
    {
      double dot = pl.DistanceTo(corner);
      if (dot >= -tolerance)
      {
        plus = true;
      }

      if (dot <= tolerance)
      {
        minus = true;
      }

      if (plus && minus)
      {
        return Relation.Crossing;
      }
    }

    return Relation.Outside;
  }

  private static Relation BrepPoint(Brep brep, BoundingBox bbox, Point3d pt, double tolerance)
  {
    // This copy is inflated so the shared bbox stays intact for the caller.
    BoundingBox b = bbox;
    b.Inflate(tolerance);
    if (!b.Contains(pt))
    {
      return Relation.Outside;
    }

    // Lying on the surface within tolerance takes priority over the inside test.
    Point3d onBrep = brep.ClosestPoint(pt);
    if (onBrep.IsValid && onBrep.DistanceTo(pt) <= tolerance)
    {
      return Relation.Crossing;
    }

    if (!brep.IsPointInside(pt, tolerance, false))
    {
      return Relation.Outside;
    }

    return Relation.Inside;
  }

  private static Relation BrepPlane(Brep brep, Plane pl, double tolerance)
  {
    // Any intersection curve or point means Crossing. A plane that misses the solid is Outside,
    // never Inside.
    Rhino.Geometry.Intersect.Intersection.BrepPlane(brep, pl, tolerance, out Curve[] curves, out Point3d[] points);

    if (curves is not null && curves.Length > 0)
    {
      return Relation.Crossing;
    }

    if (points is not null && points.Length > 0)
    {
      return Relation.Crossing;
    }

    return Relation.Outside;
  }

  private static Relation BrepCurve(Brep brep, BoundingBox bbox, Curve crv, double tolerance)
  {
    BoundingBox cbox = crv.GetBoundingBox(true);
    if (Excludes(bbox, cbox))
    {
      return Relation.Outside;
    }

    Rhino.Geometry.Intersect.Intersection.CurveBrep(crv, brep, tolerance, out Curve[] overlaps, out Point3d[] pts);

    if (overlaps is not null && overlaps.Length > 0)
    {
      return Relation.Crossing;
    }

    if (pts is not null && pts.Length > 0)
    {
      return Relation.Crossing;
    }

    // With no intersections, the curve lies wholly on one side, so its start point decides.
    if (!brep.IsPointInside(crv.PointAtStart, tolerance, false))
    {
      return Relation.Outside;
    }

    return Relation.Inside;
  }

  private static Relation BrepBrep(Brep brep, BoundingBox bbox, Brep b2, double tolerance)
  {
    BoundingBox b2box = b2.GetBoundingBox(true);
    if (Excludes(bbox, b2box))
    {
      return Relation.Outside;
    }

    Rhino.Geometry.Intersect.Intersection.BrepBrep(brep, b2, tolerance, out Curve[] overlaps, out Point3d[] pts);

    if (overlaps is not null && overlaps.Length > 0)
    {
      return Relation.Crossing;
    }

    if (pts is not null && pts.Length > 0)
    {
      return Relation.Crossing;
    }

    // With no intersections, the midpoint of the second Brep's first edge stands for the whole
    // Brep.
    if (!brep.IsPointInside(b2.Edges[0].PointAtMid, tolerance, false))
    {
      return Relation.Outside;
    }

    return Relation.Inside;
  }

  private static Relation BrepMesh(Brep brep, BoundingBox bbox, Mesh msh, double tolerance)
  {
    BoundingBox mbox = msh.GetBoundingBox(true);
    if (Excludes(bbox, mbox))
    {
      return Relation.Outside;
    }

    // The solid is meshed at render quality so mesh-mesh intersection can be used. No meshes gives
    // None.
    Mesh[] bm = brep.ToMeshSafe(MeshingParameters.QualityRenderMesh);
    if (bm.Length == 0)
    {
      return Relation.None;
    }

    foreach (Mesh bmsh in bm)
    {
      if (
        Rhino.Geometry.Intersect.Intersection.MeshMesh(
          [msh, bmsh],
          tolerance,
          out Polyline[] mxPolylines,
          false,
          out _,
          false,
          out _,
          null,
          System.Threading.CancellationToken.None,
          null)
      )
      {
        if (mxPolylines is not null && mxPolylines.Length > 0)
        {
          return Relation.Crossing;
        }
      }
    }

    // Without intersections, each disjoint piece is judged by its first vertex. Pieces on
    // different sides give Crossing; otherwise their common result is returned.
    Mesh[] ms = msh.DisjointMeshCount > 1 ? msh.SplitDisjointPieces() : [ msh ];
    Relation result = Relation.None;
    foreach (Mesh m in ms)
    {
      Relation r = brep.IsPointInside(m.Vertices.Point3dAt(0), tolerance, false) ? Relation.Inside : Relation.Outside;
      if (result is Relation.None)
      {
        result = r;
      }
      else if (result != r)
      {
        return Relation.Crossing;
      }
    }

    return result;
  }

  /// <summary>
  /// Returns true when the boxes are separated along some axis. The comparisons are strict, so
  /// boxes that only touch are not excluded.
  /// </summary>
  private static bool Excludes(BoundingBox b0, BoundingBox b1)
  {
    if (b1.Max.X < b0.Min.X)
    {
      return true;
    }

    if (b1.Min.X > b0.Max.X)
    {
      return true;
    }

    if (b1.Max.Y < b0.Min.Y)
    {
      return true;
    }

    if (b1.Min.Y > b0.Max.Y)
    {
      return true;
    }

    if (b1.Max.Z < b0.Min.Z)
    {
      return true;
    }

    if (b1.Min.Z > b0.Max.Z)
    {
      return true;
    }

    return false;
  }
}
