/*
 * Grasshopper component that cuts a sphere with a plane and outputs the resulting circle. Process
 * reads both inputs and hands them to RhinoCommon's plane–sphere intersection. It then maps each
 * of the three outcomes to output and messages: no contact gives an error and no output, tangent
 * contact gives a warning plus the returned circle, and a true section gives the circle alone.
 */
using Grasshopper.Components;
using Grasshopper.UI;
using GrasshopperIO;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Grasshopper.Extensions;

namespace CurveComponents.Circles
{
  [IoId("00000000-0108-431c-9183-1c6479229fb0")]
  public sealed class SphereSection : Component
  {
    public SphereSection() : base
    (
      new Nomen("Sphere Section", "Find the intersection circle between a plane and a sphere.",
                "Intersect", "Intersection", 2, (Rank)10)
    ) { }
		
    /// <summary>
    /// Constructor used when restoring the component from a reader; all reading is left to the base
    /// class.
    /// </summary>
    public SphereSection(IReader reader) : base(reader) { }
		
    protected override void AddInputs(InputAdder inputs)
    {
      // The defaults are a unit sphere centred at the world origin and the world XY plane through
      // that centre, so the default output is the radius-1 circle in XY.
      inputs.AddSphere ("Sphere", "Sp", "Sphere to section.")
        .Set (new [] { new Sphere (Plane.WorldXY, 1.0) });
      inputs.AddPlane  ("Plane" , "Pl", "Sectioning plane.")
        .Set (new [] { Plane.WorldXY });
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddCircle ("Circle", "Cr", "Circle defined by the intersection of the sphere and the plane.");
    }
    protected override void Process(IDataAccess access)
    {
      access.GetItem (0, out Sphere sphere);
      access.GetItem (1, out Plane plane);
      
      switch (Intersection.PlaneSphere (plane, sphere, out var circle))
      {
        // No item is set in this branch, so the output stays empty for this iteration and only the
        // error is shown.
        case PlaneSphereIntersection.None:
          access.AddError   ("Disjoint Input", "Sphere and plane do not intersect.");
          break;
        // The circle is still output alongside the warning, so downstream components receive the
        // tangent result rather than nothing.
        case PlaneSphereIntersection.Point:
          access.AddWarning ("Tangent Input", "Sphere and plane are tangent and only intersect at a point.");
          access.SetItem    (0, circle);
          break;
        case PlaneSphereIntersection.Circle:
          access.SetItem    (0, circle);
          break;
      }
    }
  }
}
