/*
 * Maps a number linearly from a source interval onto a target interval and reports how far the
 * value moved. Zero-length intervals are handled first: a degenerate source gives an error and a
 * degenerate target a warning. In both cases the target midpoint is output, so the outputs still
 * carry values.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace MathsComponents.Intervals;

[IoId("00000000-3aa6-4658-b743-b3f44e18d6a8")]
[Author("ObleDor")]
public sealed class RemapNumber: Component
{
    /// <inheritdoc />
    public RemapNumber()
        : base(
            new Nomen(
                "Remap Number",
                "Remap a number from one interval unto another.",
                "Vector",
                "Interval",
                5,
                (Rank)43))
    {
    }

    /// <inheritdoc />
    public RemapNumber(IReader reader)
        : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
        inputs.AddNumber("Number", "Nm", "Number to map.")
            .Set(0.5);
        inputs.AddInterval("Source", "Si", "Source interval to map from.")
            .Set(new Interval(0.0, 1.0));
        inputs.AddInterval("Target", "Ti", "Target interval to map unto.")
            .Set(new Interval(-10.0, 10.0));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddNumber("Number", "Nm", "Remapped number.");
        outputs.AddNumber("Displacement", "Ds", "Absolute difference between the old and new values.");
    }

    protected override void Process(IDataAccess access)
    {
        // The GetItem results are not checked, so the mapping relies on the default values set on
        // each input.
        access.GetItem(0, out double number);
        access.GetItem(1, out Interval src);
        access.GetItem(2, out Interval tgt);

        // A source of exactly zero length leaves no span to normalize over. The target midpoint is
        // still written next to the error. A tiny nonzero length passes this check.
        if (src.Length.Equals(0.0))
        {
            access.AddError("Zero-length interval.", $"The '{access.NameIn(1)}' input contains a zero length interval, which cannot be mapped from.");
            access.SetItem(0, tgt.Mid);
            access.SetItem(1, Math.Abs(number - tgt.Mid));
            return;
        }

        // A zero-length target sends every number to the same value. For a target of [3,3], any
        // input gives 3.
        if (tgt.Length.Equals(0.0))
        {
            access.AddWarning("Zero-length interval.", $"The '{access.NameIn(2)}' input contains a zero length interval which only ever allows for a single mapping.");
            access.SetItem(0, tgt.Mid);
            access.SetItem(1, Math.Abs(number - tgt.Mid));
            return;
        }

        // The mapping is not clamped: normalized is (number − T0) / (T1 − T0) and the result is T0
        // + normalized × (T1 − T0) of the target. With the defaults, 0.5 in [0,1] gives 0.5, which
        // maps to 0 in [−10,10], so the displacement is 0.5. An input of 2 gives 2, which maps to
        // 30.
        double normalized = src.NormalizedParameterAt(number);
        double result = tgt.ParameterAt(normalized);
        access.SetItem(0, result);
        access.SetItem(1, Math.Abs(number - result));
    }
}
