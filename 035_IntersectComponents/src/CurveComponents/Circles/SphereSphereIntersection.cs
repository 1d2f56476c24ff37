/*
 * Grasshopper component that intersects two spheres and outputs their shared circle. Process
 * passes both spheres to RhinoCommon's sphere–sphere intersection and switches over its four
 * outcomes. Disjoint spheres give an error with no output, tangent spheres a warning plus the
 * returned circle, and a proper intersection just the circle. Coincident spheres give a warning
 * plus the first sphere's equator.
 */
using Grasshopper.Components;
using Grasshopper.UI;
using GrasshopperIO;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Grasshopper.Extensions;

namespace CurveComponents.Circles
{
  [IoId("00000000-77f6-495f-9656-45fb44a3394f")]
  public sealed class SphereSphereIntersection : Component
  {
    public SphereSphereIntersection() : base
    (
      new Nomen("Sphere X Sphere", "Find the circular intersection of two spheres.",
                "Intersect", "Intersection", 1, (Rank)10)
    ) { }
		
    public SphereSphereIntersection(IReader reader) : base(reader) { }
		
    protected override void AddInputs(InputAdder inputs)
    {
      // The default spheres both have radius 1 with centres one unit apart along X, so they
      // overlap in a proper circle. That circle lies in the plane x = 0.5 with radius sqrt(1 -
      // 0.25) ≈ 0.866.
      inputs.AddSphere ("First Sphere", "Sa", "First sphere for intersection.")
        .Set (new [] { new Sphere (Plane.WorldXY, 1.0) });
      inputs.AddSphere ("Second Sphere", "Sb", "Second sphere for intersection.")
        .Set (new [] { new Sphere (new Point3d (1, 0, 0), 1.0) });
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddCircle ("Circle", "Cr", "Circle defined by the intersection of two spheres.");
    }
    protected override void Process(IDataAccess access)
    {
      access.GetItem (0, out Sphere sphereA);
      access.GetItem (1, out Sphere sphereB);
      
      // The enum members are fully qualified because this class has the same name as
      // Rhino.Geometry.Intersect.SphereSphereIntersection. Inside the class, the short name
      // resolves to the component itself.
      switch (Intersection.SphereSphere (sphereA, sphereB, out var circle))
      {
        case Rhino.Geometry.Intersect.SphereSphereIntersection.None:
          access.AddError   ("Disjoint Input", "Spheres do not intersect.");
          break;
        case Rhino.Geometry.Intersect.SphereSphereIntersection.Point:
          access.AddWarning ("Tangent Input", "Spheres are tangent and only intersect at a point.");
          access.SetItem    (0, circle);
          break;
        case Rhino.Geometry.Intersect.SphereSphereIntersection.Circle:
          access.SetItem    (0, circle);
          break;
        // Coincident spheres share every circle on their surface, so one representative is chosen:
        // the first sphere's equator, built from its EquatorialPlane and Radius.
        case Rhino.Geometry.Intersect.SphereSphereIntersection.Overlap:
          access.AddWarning ("Coincident Input", "Spheres are coincident and intersect everywhere.");
          access.SetItem    (0, new Circle (sphereA.EquatorialPlane, sphereA.Radius));
          break;
      }
    }
  }
}
