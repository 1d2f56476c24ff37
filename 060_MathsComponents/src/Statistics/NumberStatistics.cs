namespace MathsComponents.Statistics;

/// <summary>
/// Computes a set of statistics for a collection of numbers.
/// </summary>
[IoId("00000000-088E-4CFD-9099-A1001A36C2D2")]
[Author("ObleDor")]
public sealed class NumberStatistics : Component
{
    /// <summary>
    /// Creates a new instance of <see cref="NumberStatistics"/>.
    /// </summary>
    public NumberStatistics()
        : base(new Nomen("Statistics", "Compute a set of statistics for a collection of numbers.", "Maths", "Statistics",
            2, Rank.Important))
    { }
    /// <summary>
    /// Deserializes an instance from ghio.
    /// </summary>
    public NumberStatistics(IReader reader)
        : base(reader)
    { }
    /// <inheritdoc/>
    protected override void AddInputs(InputAdder inputs)
    {
        // Default numbers are shown on a new component and bunch up toward 5, so mean, mode and
        // median differ visibly.
        inputs.AddNumber("Numbers", "Nm", "Collection of numbers.", Access.Twig).Set(0, 1, 2, 3, 4, 4.5, 4.75, 4.9, 4.99);
    }
    /// <inheritdoc/>
    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddNumber("Mean", "Mn", "Mean, or average, of the collection.");
        outputs.AddNumber("Mode", "Mo", "Mode of the collection.");
        outputs.AddNumber("Median", "Me", "Median of the collection.");
        outputs.AddNumber("Deviation", "Dx", "Standard deviation of the collection.");
    }
    /// <inheritdoc/>
    protected override void Process(IDataAccess access)
    {
        access.GetTwig(0, out Twig<double> src);
        // Nulls are removed first, so the statistics cover only present numbers; what an empty
        // array yields is up to Maths.Statistics.
        Maths.Statistics(src.NonNullItems.ToArray(), out var mean, out var mode, out var median, out var deviation);
        access.SetItem(0, mean);
        access.SetItem(1, mode);
        access.SetItem(2, median);
        access.SetItem(3, deviation);
    }
}
