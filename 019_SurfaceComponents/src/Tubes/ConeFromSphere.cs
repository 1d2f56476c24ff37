/*
 * Grasshopper component that builds a cone from a sphere and a tip point, with its side tangent to
 * the sphere. Process rejects a tip inside or on the sphere. It then finds the two tangents from
 * the tip to a great circle that lies in a plane containing the tip. The base plane is centered
 * between the tangent points, and the cone runs from there to the tip.
 */
using Rhino.Geometry;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Types;
using Grasshopper2.Parameters;
using Grasshopper2.UI;

using GrasshopperIO;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Shapes;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;

#pragma warning disable CA1861
#pragma warning disable GH2001

namespace SurfaceComponents.Tubes
{
  [IoId("00000000-76b7-4fe5-96e4-b527f9b1425f")]
  [Author("JDoe")]
  public sealed class ConeFromSphere : Component
  {
    public ConeFromSphere() : base(new Nomen("Cone From Sphere", "Create a cone tangent to a sphere.", "Surface", "Primitive", 40, Rank.Normal))
    {
    }

    public ConeFromSphere(IReader reader) : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddSphere("Tangent Sphere", "Sp", "Sphere for cone tangency.").Set(new Sphere(Point3d.Origin, 1));
      inputs.AddPoint("Tip Point", "Pt", "Point for cone tip.").Set(new Point3d(3, 0, 0));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddTube("Cone", "Cn", "Cone tangent to sphere.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Sphere sphere);
      access.GetItem(1, out Point3d point);

      // The test uses <=, so a tip lying exactly on the sphere is rejected as well.
      if (sphere.Center.DistanceTo(point) <= sphere.Radius)
      {
        access.AddError("Invalid input.", "Cone tip may not be inside the sphere.");
        return;
      }

      var vector = point - sphere.Center;

      // The plane holds both the center-to-tip vector and a perpendicular to it. The circle of
      // sphere radius is therefore a great circle through the tip's direction, and tangents to it
      // also touch the sphere.
      var plane = new Plane(sphere.Center, vector, vector.CreatePerpendicular());
      var circle = new Circle(plane, sphere.Radius);

      if (!point.FindTangents(circle, out var tangent1, out var tangent2, out var error))
      {
        access.AddError("Unknown tangents.", error);
        return;
      }

      // With the defaults (center at the origin, radius 1, tip at (3,0,0)), the tangent points are
      // at x = 1/3, y = ±√8/3. The base origin is then (1/3,0,0), the height 8/3 and the base
      // radius √8/3 ≈ 0.943.
      plane = new Plane(0.5 * tangent1.To + 0.5 * tangent2.To, vector);
      access.SetItem(0, new Tube(plane, plane.Origin.DistanceTo(point), plane.Origin.DistanceTo(tangent1.To), 0, double.PositiveInfinity));
    }
  }
}
