/*
 * Reads one number-like argument and an Airy function kind, sorts the argument into a numeric
 * category, and writes Maths.Airy of either its real or its complex value to the single output.
 * Only the Decimal and Complex categories produce a result. A None category leaves the output
 * empty, and any other category throws. The tooltip shows the standard function figure named
 * "airy".
 */
using System;
using System.Numerics;
using Eto.Drawing;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Eto.Drawing;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using GrasshopperIO;
using Rhino.Geometry;

namespace MathsComponents.Analysis;

[IoId("00000000-BAA2-4B12-9266-F751E04F2A74")]
[Author("ObleDor")]
public sealed class Airy: Component, ICustomTooltipPainter
{
    /// <inheritdoc />
    public Airy()
        : base(
            new Nomen(
                "Airy(z)",
                "Compute the real or complex aspect of an Airy function.",
                "Maths",
                "Special",
                10,
                (Rank)10))
    {
    }

    /// <inheritdoc />
    public Airy(IReader reader)
        : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
        // The Complex exotic filter lets this input hold complex values as well as plain numbers,
        // which is why Process reads it as object rather than double.
        inputs.AddNumeric("Argument", "z", "Real or complex argument.")
            .ExoticFilter = NumericFilter.Complex;

        // SetEnum with a default AiryKind turns this integer input into a choice among the
        // AiryKind values.
        inputs.AddInteger("Function", "f", "Airy function.")
            .SetEnum(new[] { default(AiryKind) });
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddNumeric("Result", "y", "Result of $Airy(z)$.")
            .ExoticFilter = NumericFilter.Complex;
    }

    protected override void Process(IDataAccess access)
    {
        access.GetItem(0, out object arg);
        access.GetItem(1, out AiryKind kind);

        // CastOrConvert's signature needs all five out targets, though only real and complex are
        // used below.
        int integer = default;
        double real = default;
        Angle angle = default;
        Complex complex = default;
        BigInteger big = default;

        var type = NumberLikeData.CastOrConvert(
            arg,
            out integer,
            out real,
            out angle,
            out complex,
            out big);

        switch (type)
        {
            case NumberLikeType.Decimal:
                access.SetItem(0, Maths.Airy(kind, real));
                break;
            case NumberLikeType.Complex:
                access.SetItem(0, Maths.Airy(kind, complex));
                break;
            // A None category sets nothing and raises no message, so this iteration leaves the
            // output unset.
            case NumberLikeType.None:
                break;
            // Any category not named above ends up here and throws instead of being passed to
            // Maths.Airy.
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    Action<Context, Rectangle>? ICustomTooltipPainter.TooltipPainter => FxBundle.CreateStandardFunction("airy").Draw;
}
