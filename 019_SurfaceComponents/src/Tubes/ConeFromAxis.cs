/*
 * Grasshopper component that turns an axis line, a radius field and a cap flag into a cone,
 * returned as a Tube shape. Process reads the three inputs by index and rejects a zero-length
 * axis. It then samples the field at the axis start for the base radius and emits a Tube that runs
 * along the axis with a second radius of zero.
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
  [IoId("00000000-5ffd-4504-a1d0-4d1ade55f740")]
  [Author("JDoe")]
  public sealed class ConeFromAxis : Component
  {
    public ConeFromAxis() : base(new Nomen("Cone From Axis", "Create a cone from an axis line.", "Surface", "Primitive", 40, Rank.Normal))
    {
    }

    public ConeFromAxis(IReader reader) : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddLine("Cone Axis", "Ax", "Central axis for cone.").Set(new Line(0, 0, 0, 0, 0, 3));
      inputs.AddField("Radius", "Rd", "Radius of cone at start of axis line.", new UiNumber(2, 1, 0.1M, 100));
      inputs.AddBoolean("Cap", "Cp", "True if the cone needs to be capped.").Set(true);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddTube("Cone", "Cn", "Cone defined by axis and radius.");
    }

    protected override void Process(IDataAccess access)
    {
      // Indices 0, 1 and 2 follow the order in which AddInputs registers the inputs; reordering
      // either place changes what each index reads.
      access.GetItem(0, out Line axis);
      access.GetItem(1, out Field field);
      access.GetItem(2, out bool cap);

      access.VerifyNonZeroVector(axis.Direction, "axis span");

      // The field is sampled only at the axis start, so a varying field affects only the base
      // radius; for the default axis it is read at the origin.
      double radius = field.ScalarAt(axis.From);
      access.RectifyNonNegative(ref radius, "radius");

      // Despite its name, height is passed as the Tube's fifth argument, the wall, as ModifyTube
      // shows. It is infinite when cap is true and zero otherwise, while axis.Length supplies the
      // cone's length.
      double height = double.PositiveInfinity;

      var plane = new Plane(axis.From, axis.UnitTangent);
      access.SetItem(0, new Tube(plane, axis.Length, radius, 0, cap ? height : 0));
    }
  }
}
