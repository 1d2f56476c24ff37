/*
 * Grasshopper component that makes a Tube from an axis line, two radius fields and a wall
 * thickness. Process rejects a zero-length axis and samples the start radius field at axis.From
 * and the end radius field at axis.To. It clamps both radii and the wall to non-negative values,
 * then builds the Tube on a plane at the axis start, facing along the axis.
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
  [IoId("00000000-3716-4507-9928-edf22cff4250")]
  [Author("JDoe")]
  public sealed class TubeFromAxis : Component
  {
    public TubeFromAxis() : base(new Nomen("Tube From Axis", "Create a tube from an axis.", "Surface", "Primitive", 40, Rank.Obscure))
    {
    }

    public TubeFromAxis(IReader reader) : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddLine("Tube Axis", "Ax", "Central axis for tube.").Set(new Line(0, 0, 0, 0, 0, 1));
      inputs.AddField("Start Radius", "R1", "Radius of tube at axis start.", new UiNumber(2, 1, 0.1M, 100));
      inputs.AddField("End Radius", "R2", "Radius of tube at axis end.", new UiNumber(2, 1, 0.1M, 100));
      // The default wall is infinite, the same value the cone components pass when capping.
      inputs.AddNumber("Wall Thickness", "Wl", "Thickness of the tube walls.").Set(double.PositiveInfinity);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddTube("Tube", "Tb", "Tube defined by axis and radii.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Line axis);
      access.GetItem(1, out Field field1);
      access.GetItem(2, out Field field2);
      access.GetItem(3, out double wallThickness);

      access.VerifyNonZeroVector(axis.Direction, "axis span");

      // The two fields are sampled at opposite ends. Wiring the same varying field into both
      // inputs can therefore still give different radii, for example r = z along the default axis
      // gives 0 and 1.
      double radius1 = field1.ScalarAt(axis.From);
      double radius2 = field2.ScalarAt(axis.To);
      access.RectifyNonNegative(ref radius1, "start radius");
      access.RectifyNonNegative(ref radius2, "end radius");

      // The wall is rectified like the radii, so a negative wall is corrected here before it
      // reaches the Tube.
      access.RectifyNonNegative(ref wallThickness, "wall thickness");

      // The plane's normal is the axis unit tangent, so Radius 1 sits at axis.From and the tube
      // extends axis.Length toward axis.To.
      var plane = new Plane(axis.From, axis.UnitTangent);
      access.SetItem(0, new Tube(plane, axis.Length, radius1, radius2, wallThickness));
    }
  }
}
