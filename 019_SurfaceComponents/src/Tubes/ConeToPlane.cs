/*
 * Grasshopper component that builds a cone from a base plane and extends it until it meets a tip
 * plane. Process samples the radius field at the base origin. It intersects the base plane's
 * normal line with the tip plane to get the height, then emits a Tube with a zero second radius
 * and an infinite wall.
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
using Rhino.Geometry.Intersect;

#pragma warning disable CA1861
#pragma warning disable GH2001

namespace SurfaceComponents.Tubes
{
  [IoId("00000000-235e-41f5-b81e-fd665e89b509")]
  [Author("JDoe")]
  public sealed class ConeToPlane : Component
  {
    public ConeToPlane() : base(new Nomen("Cone To Plane", "Create a cone which extends to a plane.", "Surface", "Primitive", 40, Rank.Normal))
    {
    }

    public ConeToPlane(IReader reader) : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddPlane("Base Plane", "Bp", "Cone base plane.").Set(Plane.WorldXY);
      inputs.AddField("Radius", "Rd", "Radius of cone at base plane", new UiNumber(2, 1, 0.1M, 100));
      inputs.AddPlane("Tip Plane", "Tp", "Plane coincident with tip of cone.").Set(new Plane(new Point3d(0, 0, 1), Vector3d.XAxis, Vector3d.YAxis));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddTube("Cone", "Cn", "Cone coincident with tip plane.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Plane basePlane);
      access.GetItem(1, out Field field);
      access.GetItem(2, out Plane tipPlane);

      // The field is read only at the base origin, so the base radius depends on the base plane's
      // location and not on the tip plane.
      double radius = field.ScalarAt(basePlane.Origin);
      access.RectifyNonNegative(ref radius, "radius");

      // The line runs from the origin to origin plus the unit ZAxis, so the returned parameter d
      // equals the distance along the normal. With the defaults (WorldXY and a tip plane at z =
      // 1), d is 1. The intersection fails when the normal is parallel to the tip plane.
      if (!Intersection.LinePlane(new Line(basePlane.Origin, basePlane.ZAxis), tipPlane, out double d))
      {
        access.AddError("Invalid inputs.", "Perpendicular of base plane does not intersect the tip plane.");
        return;
      }

      // This value is passed as the Tube's wall argument, not as its height; d supplies the
      // height.
      double height = double.PositiveInfinity;

      access.SetItem(0, new Tube(basePlane, d, radius, 0, height));
    }
  }
}
