/*
 * Intersects two spheres using Intersection.SphereSphere, which the SphereSphereType alias
 * distinguishes from this class's own name. Disjoint spheres give an error and no output, and
 * tangent spheres give a warning plus the result. Coincident spheres give a warning and the first
 * sphere's equator, and a proper intersection gives the circle alone.
 */
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using SphereSphereType = Rhino.Geometry.Intersect.SphereSphereIntersection;

namespace IntersectComponents.Analysis;

[IoId("00000000-77f6-495f-9656-45fb44a3394f")]
[Author("JaneD")]
public sealed class SphereSphereIntersection : Component
{
  public SphereSphereIntersection()
    : base(new Nomen("Sphere-Sphere", "Find the circular intersection of two spheres.", "Intersect", "Intersection", 5, Rank.Normal))
  { }

  public SphereSphereIntersection(IReader reader)
    : base(reader)
  { }

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddSphere("First Sphere", "Sa", "First sphere for intersection.").Set(new Sphere(Plane.WorldXY, 1));
    // The default spheres both have radius 1 with centres 1 apart, so they overlap and meet in a
    // circle.
    inputs.AddSphere("Second Sphere", "Sb", "Second sphere for intersection.").Set(new Sphere(new Point3d(1, 0, 0), 1));
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddCircle("Circle", "Ci", "Circle defined by the intersection of two spheres.");
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem<Sphere>(0, out var sphereA);
    access.GetItem<Sphere>(1, out var sphereB);

    switch (Intersection.SphereSphere(sphereA, sphereB, out var result))
    {
      case SphereSphereType.None:
        access.AddError("Disjoint Input", "Spheres do not intersect.");
        break;
      case SphereSphereType.Overlap:
        access.AddWarning("Coincident Input", "Spheres are coincident and intersect everywhere.");
        // Coincident spheres have no single intersection circle, so the equator of the first
        // sphere is output instead.
        access.SetItem(0, new Circle(sphereA.EquatorialPlane, sphereA.Radius));
        break;
      case SphereSphereType.Point:
        access.AddWarning("Tangent Input", "Spheres are tangent and only intersect at a point.");
        access.SetItem(0, result);
        break;
      case SphereSphereType.Circle:
        access.SetItem(0, result);
        break;
    }
  }
}
