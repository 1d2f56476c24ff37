namespace MathsComponents.Statistics;

/// <summary>
/// Computes the statistical P-value for a collection of values.
/// </summary>
[IoId("00000000-7e2f-4f0d-aacf-fcefd5181052")]
[Author("ObleDor")]
public sealed class PValueFromSamples : Component
{
    /// <summary>
    /// Creates a new instance of <see cref="PValueFromSamples"/>.
    /// </summary>
    public PValueFromSamples()
        : base(new Nomen("P-Value From Samples", "Compute the statistical P-value from a t-test.", "Maths", "Statistics",
            2,
            Rank.Hidden))
    { }

    /// <summary>
    /// Deserializes an instance from ghio.
    /// </summary>
    public PValueFromSamples(IReader reader)
        : base(reader)
    { }

    /// <inheritdoc/>
    protected override void AddInputs(InputAdder inputs)
    {
        inputs.AddNumber("Numbers", "Nm", "Sample values.", Access.Twig);
        var expect = inputs.AddNumber("Expectation", "Ex", "Expected mean of samples.", Access.Item);
        // A one-element array of zeros makes the default expected mean 0.
        expect.Set(new double[1]);
    }

    /// <inheritdoc/>
    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddNumber("P-Value", "Pv", "P-Value of samples with respect to the expected average.");
    }

    /// <inheritdoc/>
    protected override void Process(IDataAccess access)
    {
        access.GetTwig(0, out Twig<double> src);
        access.GetItem(1, out double expect);
        var values = src.NonNullItems.ToArray();
        // n counts only the non-null samples, and it also feeds the standard error below.
        var n = values.Length;
        if (n == 0)
        {
            access.AddError("Invalid Samples.", "At least one sample is required for a valid P-value.");
            return;
        }
        Maths.Statistics(values, out var avg, out _, out _, out var sigma);
        // A near-zero deviation would make the standard error zero and the t value infinite or
        // NaN, for example with all samples equal.
        if (Math.Abs(sigma) < 1E-128)
        {
            access.AddError("Invalid Samples.", "The standard deviation of the samples must not be zero.");
            return;
        }
        // The one-sample t statistic, turned into the two-sided P-value with n - 1 degrees of freedom.
        var t = (avg - expect) / (sigma / Math.Sqrt(n));
        access.SetItem(0, 2.0 * (1.0 - MathNet.Numerics.Distributions.StudentT.CDF(0.0, 1.0, n - 1, Math.Abs(t))));
    }
}
