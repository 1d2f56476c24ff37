/*
 * Lays intervals end to end while keeping each one's length. The stack starts from the optional
 * start input, or else from the first non-null interval's T0. Each output interval begins where
 * the previous one ended, and a parallel list records how far each was shifted. Null positions and
 * item metadata are captured up front so both outputs keep the input's layout.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace MathsComponents.Intervals;

[IoId("00000000-85B1-4FFA-9F3C-FF68F4CD9DE8")]
[Author("ObleDor")]
public sealed class StackIntervals: Component
{
    /// <inheritdoc />
    public StackIntervals()
        : base(
            new Nomen(
                "Stack Intervals",
                "Stack a set of intervals end to end.",
                "Vector",
                "Interval",
                10,
                (Rank)10))
    {
    }

    /// <inheritdoc />
    public StackIntervals(IReader reader)
        : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
        inputs.AddInterval("Intervals", "In", "Intervals to stack.", Access.Twig)
            .Set(new Interval(0.0, 1.0), new Interval(0.5, 1.5), new Interval(8.25, 8.75));

        // Requirement.MayBeMissing lets the start be absent without stopping the iteration.
        // GetItem's return value then tells Process whether a start was given.
        inputs.AddNumber("Stack Start", "Ss", "Optional start of first interval in the stack.", Access.Item, Requirement.MayBeMissing);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddInterval("Stacked Intervals", "St", "List of consecutive intervals.", Access.Twig);
        outputs.AddNumber("Element Offsets", "Eo", "Offset applied to each interval in the stack.", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
        access.GetTwig(0, out Twig<Interval> twig);
        bool hasStart = access.GetItem(1, out double start);

        // Both arrays are taken from the unmodified input so the outputs can rebuild nulls and
        // metadata at the same positions.
        bool[] nulls = twig.ToNullArray(ToArrayMethod.Always);
        var metas = twig.ToMetaArray(ToArrayMethod.Always);

        // With no start input, the first non-null interval's T0 becomes the start, so that
        // interval keeps its place and its offset is 0.
        if (!hasStart && twig.ItemCount > 0)
        {
            for (int i = 0; i < twig.LeafCount; ++i)
            {
                if (twig.NullAt(i))
                    continue;

                start = twig[i].Item.T0;
                break;
            }
        }

        var stack = new Interval[twig.LeafCount];
        var offsets = new double[twig.LeafCount];

        for (int i = 0; i < twig.LeafCount; ++i)
        {
            var p = twig[i];

            // A null entry leaves its stack slot at the default Interval and its offset at 0, and
            // does not advance start. The nulls array marks these slots null again in the output.
            if (p is null)
                continue;

            var interval = p.Item;

            // With the default inputs and start 0: [0,1] stays [0,1] with offset 0. [0.5,1.5]
            // becomes [1,2] with offset 0.5. [8.25,8.75] becomes [2,2.5] with offset −6.25.
            offsets[i] = start - interval.T0;
            stack[i] = new Interval(start, start + interval.Length);
            start = stack[i].T1;
        }      

        access.SetTwig(0, Garden.TwigFromList(stack, metas, nulls));
        // The offsets list reuses the null layout but passes no metadata, so only the interval
        // output carries the input's metas.
        access.SetTwig(1, Garden.TwigFromList(offsets, null, nulls));
    }
}
