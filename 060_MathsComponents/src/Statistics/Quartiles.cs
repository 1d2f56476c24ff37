/*
 * Reduces a twig of numbers to its five-number summary: the smallest value, the three quartiles
 * and the largest value. Process drops null items, hands the rest to Maths.Quartiles and writes
 * the five results to outputs 0 to 4 in the order the outputs are declared.
 */
namespace MathsComponents.Statistics;

/// <summary>
/// Computes the quartiles of a collection of numbers.
/// </summary>
[IoId("00000000-58F7-4EDE-A2DB-084B5C45E491")]
[Author("ObleDor")]
public sealed class Quartiles : Component
{
    /// <summary>
    /// Creates a new instance of <see cref="Quartiles"/>.
    /// </summary>
    public Quartiles()
        : base(new Nomen("Quartiles", "Compute the set of Quartiles for a collection of numbers.", "Maths",
            "Statistics",2, Rank.Normal))
    { }
    /// <summary>
    /// Deserializes an instance from ghio.
    /// </summary>
    public Quartiles(IReader reader)
        : base(reader)
    { }
    /// <inheritdoc/>
    protected override void AddInputs(InputAdder inputs)
    {
        inputs.AddNumber("Numbers", "Nm", "Collection of numbers.", Access.Twig);
    }
    /// <inheritdoc/>
    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddNumber("Min", "Mn", "Smallest value in collection.");
        outputs.AddNumber("First Quartile", "Q1", "First quartile of collection.");
        outputs.AddNumber("Second Quartile", "Q2", "Second quartile or median.");
        outputs.AddNumber("Third Quartile", "Q3", "Third quartile of collection.");
        outputs.AddNumber("Max", "Mx", "Largest value in collection.");
    }
    /// <inheritdoc/>
    protected override void Process(IDataAccess access)
    {
        access.GetTwig(0, out Twig<double> src);
        // Only the non-null items are passed, so null entries affect neither the count nor the
        // quartile positions.
        Maths.Quartiles(src.NonNullItems, out var min, out var q1, out var q2, out var q3, out var max);
        // The output indices follow the declaration order in AddOutputs, and reordering either
        // side would mislabel the results.
        access.SetItem(0, min);
        access.SetItem(1, q1);
        access.SetItem(2, q2);
        access.SetItem(3, q3);
        access.SetItem(4, max);
    }
}
