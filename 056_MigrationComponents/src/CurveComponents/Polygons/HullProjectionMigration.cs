/*
 * A migration-aide component that flattens a hull polyline onto a plane. The plane comes from
 * GetPointsInPlane, which works from the optional plane input and the twig of points. A copy of
 * the hull is then transformed by a planar projection onto that plane and written to the single
 * output.
 */
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc.Migration;
using Rhino.Collections;
using Rhino.Geometry;

namespace CurveComponents.Polygons;

[IoId("00000000-c50c-47bb-96f1-7cc4c3fdd09d")]
[Author("ObleDor")]
public sealed class HullProjectionMigration : MigrationAideComponent
{
  internal const string Id = "00000000-c50c-47bb-96f1-7cc4c3fdd09d";

  public HullProjectionMigration() : base("Hull Projection", "Project a hull polyline onto the plane of its points.", "Curve", "Line", 0, 0)
  {
  }

  public HullProjectionMigration(IReader reader) : base(reader, 0, 0)
  {
  }

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddPolyline("Hull", "H", "Hull polyline through the original points.", Grasshopper2.Parameters.Access.Item);
    // The plane may be missing, in which case the plane is derived from the points, as its
    // description states.
    inputs.AddPlane("Plane", "Pl", "Optional base plane. If omitted, the plane which best approximates the points is used.", Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MayBeMissing);
    inputs.AddPoint("Points", "Pt", "Points the hull was computed for.", Grasshopper2.Parameters.Access.Twig);
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddPolyline("Hull", "H", "Hull polyline projected onto the base plane.", Grasshopper2.Parameters.Access.Item);
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Polyline hull);
    Plane plane = default;
    Point3d[] points = default;
    Point2d[] planarPoints = default;
    access.GetPointsInPlane(1, 2, out plane, out points, out planarPoints);

    // The hull is copied into a new polyline so that the in-place transform through the
    // Point3dList cast leaves the input polyline untouched.
    var projected = new Polyline(hull);
    ((Point3dList)projected).Transform(Transform.PlanarProjection(plane));

    access.SetItem(0, projected);
  }
}
