/*
 * Reads a real argument and a Bessel function kind and writes Maths.Bessel of the pair to one
 * numeric output. If either input is missing, the iteration stops with nothing set. The tooltip
 * shows the standard function figure named "bessel".
 */
using System;
using Eto.Drawing;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Eto.Drawing;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using GrasshopperIO;
using Rhino.Geometry;

namespace MathsComponents.Analysis;

[IoId("00000000-B46C-4E7C-9EEC-3810C1FCBC4B")]
[Author("ObleDor")]
public sealed class Bessel: Component, ICustomTooltipPainter
{
    /// <inheritdoc />
    public Bessel()
        : base(
            new Nomen(
                "Bessel(x)",
                "Compute the real component of a Bessel function.",
                "Maths",
                "Special",
                10,
                (Rank)10))
    {
    }

    /// <inheritdoc />
    public Bessel(IReader reader)
        : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
        // Unlike the Airy component, this input has no complex filter, so only real arguments
        // reach Process.
        inputs.AddNumber("Argument", "x", "Bessel argument.");

        // SetEnum with a default BesselKind turns this integer input into a choice among the
        // BesselKind values.
        inputs.AddInteger("Function", "f", "Bessel function.")
            .SetEnum(new[] { default(BesselKind) });
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddNumber("Result", "y", "Result of $Bessel(x)$.");
    }

    protected override void Process(IDataAccess access)
    {
        // A false return from GetItem ends the iteration with the output unset. The kind is only
        // read once the argument is present.
        if (!access.GetItem(0, out double arg))
            return;

        if (!access.GetItem(1, out BesselKind kind))
            return;

        access.SetItem(0, Maths.Bessel(kind, arg));
    }

    Action<Context, Rectangle>? ICustomTooltipPainter.TooltipPainter => FxBundle.CreateStandardFunction("bessel").Draw;
}
