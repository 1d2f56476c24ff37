/*
 * Sections a possibly rotated box with a plane. The plane is moved into the box's own frame, where
 * the box becomes an axis-aligned bounding box built from its intervals. The polyline found there
 * by Intersection.PlaneBoundingBox is mapped back to world space. If there is no intersection, the
 * output stays empty and no message is added.
 */
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace IntersectComponents.Physical;

[IoId("00000000-297e-4cf3-ad0e-c7df7d26e312")]
[Author("JaneD")]
public sealed class BoxSection : Component
{
  public BoxSection()
    : base(new Nomen("Box Section", "Find the intersection polyline between a plane and a box.", "Intersect", "Intersection", 40, Rank.Normal))
  { }

  public BoxSection(IReader reader)
    : base(reader)
  { }

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddBox("Box", "Bx", "Box for intersection.").Set(new Box(new Plane(Point3d.Origin, new Vector3d(1, 1, 2)), new Interval(-2, 2), new Interval(-2, 2), new Interval(-0.5, 0.5)));
    inputs.AddPlane("Plane", "Pl", "Plane for intersection.").Set(Plane.WorldXY);
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddPolyline("Polyline", "Pl", "Polyline intersection.");
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem<Box>(0, out var box);
    access.GetItem<Plane>(1, out var plane);

    var p = plane;
    // PlaneBoundingBox works on an axis-aligned box, so the plane is expressed in the box's local
    // coordinates instead of rotating the box.
    p.Transform(Transform.PlaneToPlane(box.Plane, Plane.WorldXY));
    var b = new BoundingBox(box.X.Min, box.Y.Min, box.Z.Min, box.X.Max, box.Y.Max, box.Z.Max);

    if (Intersection.PlaneBoundingBox(p, b, out var polyline))
    {
      // The inverse plane-to-plane mapping puts the polyline back into the box's original
      // orientation.
      polyline.Transform(Transform.PlaneToPlane(Plane.WorldXY, box.Plane));
      access.SetItem(0, polyline);
    }
  }
}
