/*
 * Shifts an incoming Function by offsets along X and Y, or passes it through unchanged when both
 * offsets are zero. The shift is a library MoveFunction that maps the origin onto the point (dx,
 * dy).
 */
#pragma warning disable CA1812


using Grasshopper2.Types.Functions;
using Grasshopper2.Components;
using Grasshopper2.UI;
using Rhino.Geometry;

namespace MathsComponents.Functions;

[IoId("00000000-8f4a-45e1-8ad6-99077985335a")]
[Author("ObleDor")]
public sealed class MoveFunction : Component
{
    public MoveFunction()
      : base(new Nomen("Move Function", "Move an existing function along X and Y axis directions.", "Maths", "Function", 10, Rank.Vital))
    {
    }

    public MoveFunction(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
        inputs.AddFunction("Function", "Fn", "Function to move.").Set(new Grasshopper2.Types.Functions.Standard.SineFunction());
        inputs.AddNumber("X motion", "Dx", "Motion along the X-axis.").Set(0.0);
        inputs.AddNumber("Y motion", "Dy", "Motion along the Y-axis.").Set(0.0);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddFunction("Result", "Fn", "Moved function.");
    }

    protected override Grasshopper2.UI.Icon.IIcon IconInternal => Grasshopper2.UI.Icon.AbstractIcon.FromResource("MoveFunction", typeof(Grasshopper2.Maths));

    protected override void Process(IDataAccess access)
    {
        access.GetItem(0, out Function f);
        access.GetItem(1, out double dx);
        access.GetItem(2, out double dy);

        // With zero motion the input instance itself is output, so no wrapper is added; -0.0 also
        // counts as zero here.
        if (dx == 0.0 && dy == 0.0)
        {
            access.SetItem(0, f);
            return;
        }

        // For dx=2, dy=-1 the move runs from (0,0) to (2,-1). The base function is passed last,
        // after both points.
        Function result = new Grasshopper2.Types.Functions.Standard.MoveFunction(new Point2d(0.0, 0.0), new Point2d(dx, dy), f);
        access.SetItem(0, result);
    }
}
