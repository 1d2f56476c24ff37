/*
 * Blurs a twig of numbers by replacing each value with a smoothed combination of its neighbours
 * within a radius. Process reads the radius, method, inclusion flag and edge treatment. When there
 * is nothing to do it returns the input unchanged; otherwise it runs Maths.Smooth and rebuilds the
 * twig with the source's meta data and nulls.
 */
namespace MathsComponents.Statistics;

using static Grasshopper2.Maths;

/// <summary>
/// Smoothes the values of sequential numbers.
/// </summary>
[IoId("00000000-51B2-42B0-952E-6E1539FDE8F7")]
[Author("ObleDor")]
public sealed class SmoothNumbers : Component
{
    /// <summary>
    /// Creates a new instance of <see cref="SmoothNumbers"/>.
    /// </summary>
    public SmoothNumbers()
        : base(new Nomen("Blur Numbers", "Blur a sequence of numbers.", "Maths", "Statistics",
            4, Rank.Normal))
    { }
    /// <summary>
    /// Deserializes an instance from ghio.
    /// </summary>
    public SmoothNumbers(IReader reader)
        : base(reader)
    {
        // A deserialized instance holding only four inputs gets the Edges input appended. It
        // defaults to Pad instead of the Clamp used by new instances, so Process can always read
        // index 4.
        if(Parameters.InputCount == 4) Parameters.AddInput(CreateEdgesParameter(SmoothEdge.Pad));
    }

    private static Grasshopper2.Parameters.Standard.IntegerParameter CreateEdgesParameter(SmoothEdge edge)
    {
        return new Grasshopper2.Parameters.Standard.IntegerParameter(nomen: new Nomen("Edges",
            "Treatment of values beyond the ends of the sequence."), Access.Item)
            { UserName = "Ed" }.SetEnum(edge);
    }


    /// <inheritdoc/>
    protected override void AddInputs(InputAdder inputs)
    {
        inputs.AddNumber("Numbers", "Nm", "Numbers to blur.", Access.Twig);
        inputs.AddInteger("Radius", "Rd", "Smoothing radius.", new UiInteger(1, 1, 10));
        inputs.AddInteger("Method", "Mt", "Smoothing method.").SetEnum(SmoothKind.Mean);
        var inExclude = inputs.AddBoolean("Inclusive", "In", "Take the central value into account during blurring.",
            ("Include", "Consider the central number and all neighbours within range."),
            ("Exclude", "Only consider surrounding numbers."));
        inExclude.Set(true);
        inputs.Add(CreateEdgesParameter(SmoothEdge.Clamp));
    }

    /// <inheritdoc/>
    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddNumber("Sequence", "Sq", "Blurred sequence.", Access.Twig);
    }
    /// <inheritdoc/>
    protected override void Process(IDataAccess access)
    {
        access.GetTwig(0, out Twig<double> numbers);
        access.GetItem(1, out int amount);
        access.GetItem(2, out SmoothKind kind);
        access.GetItem(3, out bool inExclude);
        access.GetItem(4, out SmoothEdge edge);
        // The radius is corrected to a non-negative value before it is used.
        access.RectifyNonNegative(ref amount, "radius");
        // A radius of zero or the None method leaves every value as it is, so the original twig is
        // forwarded untouched.
        if (amount == 0 || kind == SmoothKind.None)
        {
            access.SetTwig(0, numbers);
            return;
        }
        var values = numbers.ToNullAwareArray();
        values = Maths.Smooth(kind, amount, inExclude, edge, values);
        // Meta data and null flags are copied from the source twig, so positions that were null in
        // the input stay marked as null.
        access.SetTwig(0, values, numbers.ToMetaArray(default(ToArrayMethod)), numbers.ToNullArray(default(ToArrayMethod)));
    }
}
