/*
 * Takes a box and six signed amounts and moves each of its six faces along the box's own axes.
 * Process reads the inputs by the indices AddInputs registers them under, subtracts each
 * negative-side amount from the start of its interval and adds each positive-side amount to the
 * end. A positive value therefore pushes a face outwards and a negative value pulls it inwards,
 * and the box keeps its plane.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Grasshopper2.Types;

namespace SurfaceComponents.Boxes;

[IoId("00000000-6f63-4335-a6e5-cd0b20599fc6")]
[Author("ObleDor")]
public sealed class AdjustBoxSides : Component
{
    public AdjustBoxSides()
        : base(new Nomen("Adjust Box Sides", "Move the sides of a box inwards or outwards.", "Surface", "Primitive",
            11))
    {
    }

    public AdjustBoxSides(IReader reader) : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
        // The default is a unit box on world XY. The default X- of -1.5 moves its negative X face
        // inwards past the positive one.
        inputs.AddBox("Original Box", "Bx", "Box to adjust").Set(new Rhino.Geometry.Box(Rhino.Geometry.Plane.WorldXY,
            new Rhino.Geometry.Interval(0, 1), new Rhino.Geometry.Interval(0, 1), new Rhino.Geometry.Interval(0, 1)));
        inputs.AddNumber("Negative X", "X-", "Adjustment amount for the negative X face.").Set(-1.5);
        inputs.AddNumber("Positive X", "X+", "Adjustment amount for the positive X face.").Set(1.0);
        inputs.AddNumber("Negative Y", "Y-", "Adjustment amount for the negative Y face.").Set(0);
        inputs.AddNumber("Positive Y", "Y+", "Adjustment amount for the positive Y face.").Set(0);
        inputs.AddNumber("Negative Z", "Z-", "Adjustment amount for the negative Z face.").Set(0);
        inputs.AddNumber("Positive Z", "Z+", "Adjustment amount for the positive Z face.").Set(0);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddBox("Box", "Bx", "Box with adjusted sides.");
    }

    protected override void Process(IDataAccess access)
    {
        access.GetItem(0, out Rhino.Geometry.Box box);
        access.GetItem(1, out double min_x);
        access.GetItem(2, out double max_x);
        access.GetItem(3, out double min_y);
        access.GetItem(4, out double max_y);
        access.GetItem(5, out double min_z);
        access.GetItem(6, out double max_z);

        // Box.X, Y and Z return Interval structs, so each one is copied, edited and assigned back.
        // Setting box.X.T0 directly would not change the box.
        var bbox_x = box.X;
        var bbox_y = box.Y;
        var bbox_z = box.Z;

        // Worked example with the defaults on X = [0,1]: T0 = 0 - (-1.5) = 1.5 and T1 = 1 + 1.0 =
        // 2, which gives [1.5, 2].
        bbox_x.T0 -= min_x;
        bbox_x.T1 += max_x;
        bbox_y.T0 -= min_y;
        bbox_y.T1 += max_y;
        bbox_z.T0 -= min_z;
        bbox_z.T1 += max_z;

        box.X = bbox_x;
        box.Y = bbox_y;
        box.Z = bbox_z;

        // An adjustment can push a start past its end. For example, X- = -3 on [0,1] gives [3,1].
        // The box passes through MakeIncreasing before output.
        access.SetItem(0, box.MakeIncreasing());
    }
}
