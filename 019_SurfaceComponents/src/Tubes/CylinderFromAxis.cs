/*
 * Grasshopper component that makes a cylinder, as a Tube shape, from an axis line, a radius field
 * and a cap flag. Process reads the inputs by index and rejects a zero-length axis. It samples the
 * field once at the axis start and uses that radius at both ends, so the result has a constant
 * radius along axis.Length.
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
  [IoId("00000000-c233-4016-8aa8-3c8111bd3ba1")]
  [Author("JDoe")]
  public sealed class CylinderFromAxis : Component
  {
    public CylinderFromAxis() : base(new Nomen("Cylinder From Axis", "Create a cylinder from an axis line.", "Surface", "Primitive", 40, Rank.Obscure))
    {
    }

    public CylinderFromAxis(IReader reader) : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddLine("Cylinder Axis", "Ax", "Central axis for cylinder.").Set(new Line(0, 0, 0, 0, 0, 5));
      inputs.AddField("Radius", "Rd", "Radius of cylinder", new UiNumber(2, 1, 0.1M, 100));
      inputs.AddBoolean("Cap", "Cp", "True if the cylinder needs to be capped.").Set(true);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddTube("Cylinder", "Cy", "Cylinder defined by axis and radius.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Line axis);
      access.GetItem(1, out Field field);
      access.GetItem(2, out bool cap);

      // A zero-length axis is rejected here; UnitTangent further down needs a nonzero direction to
      // build the plane.
      access.VerifyNonZeroVector(axis.Direction, "axis span");

      // The field is sampled only at axis.From. For the default axis, from the origin to (0,0,5),
      // it is read at the origin and applies to the whole cylinder.
      double radius = field.ScalarAt(axis.From);
      access.RectifyNonNegative(ref radius, "radius");

      // Passed as the fifth Tube argument, which is the wall, not a height: infinite when cap is
      // true, zero otherwise.
      double height = double.PositiveInfinity;

      var plane = new Plane(axis.From, axis.UnitTangent);
      // The same radius is passed for both ends, which is what makes this a cylinder rather than a
      // cone.
      access.SetItem(0, new Tube(plane, axis.Length, radius, radius, cap ? height : 0));
    }
  }
}
