/*
 * Intersects a plane with a sphere using Intersection.PlaneSphere and turns the outcome into
 * output. A disjoint pair gives an error and no circle, a tangent pair gives a warning plus the
 * result, and a proper section gives the circle alone.
 */
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace IntersectComponents.Analysis;

[IoId("00000000-0108-431c-9183-1c6479229fb0")]
[Author("JaneD")]
public sealed class SphereSection : Component
{
  public SphereSection()
    : base(new Nomen("Sphere Section", "Find the intersection circle between a plane and a sphere.", "Intersect", "Intersection", 40, Rank.Normal))
  { }

  public SphereSection(IReader reader)
    : base(reader)
  { }

  protected override void AddInputs(InputAdder inputs)
  {
    // The defaults are a unit sphere centred on the origin and the XY plane through its centre,
    // which cut in a circle of radius 1.
    inputs.AddSphere("Sphere", "Sp", "Sphere for intersection.").Set(new Sphere(Plane.WorldXY, 1));
    inputs.AddPlane("Plane", "Pl", "Sectioning plane.").Set(Plane.WorldXY);
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddCircle("Circle", "Ci", "Circle at the intersection of the sphere and the plane.");
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem<Sphere>(0, out var sphere);
    access.GetItem<Plane>(1, out var plane);

    switch (Intersection.PlaneSphere(plane, sphere, out var result))
    {
      case PlaneSphereIntersection.None:
        access.AddError("Disjoint Input", "Sphere and plane do not intersect.");
        break;
      // On tangency the result is still written out, even though the contact is a single point.
      case PlaneSphereIntersection.Point:
        access.AddWarning("Tangent Input", "Sphere and plane are tangent and only intersect at a point.");
        access.SetItem(0, result);
        break;
      case PlaneSphereIntersection.Circle:
        access.SetItem(0, result);
        break;
    }
  }
}
