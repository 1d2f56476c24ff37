using System.Numerics;
using Grasshopper2.Types;
namespace MathsComponents.Statistics;

/// <summary>
/// Compute the weighted mean, or average, of a collection of values.
/// </summary>
[IoId("00000000-3e46-4b3b-a86d-aedb3e3e32ff")]
[Author("ObleDor")]
public sealed class WeightedMean : Component
{
    /// <summary>
    /// Creates a new instance of <see cref="WeightedMean"/>.
    /// </summary>
    public WeightedMean()
        : base(new Nomen("Weighted Mean", "Compute the weighted average of a collection of values.", "Maths",
            "Statistics", 2, Rank.Normal))
    { }
    /// <summary>
    /// Deserializer.
    /// </summary>
    public WeightedMean(IReader reader)
        : base(reader)
    { }
    /// <inheritdoc/>
    protected override void AddInputs(InputAdder inputs)
    {
        inputs.AddGeneric("Values", "Vl", "Collection of values.", Access.Twig);
        inputs.AddNumber("Weights", "Wg", "Weight for each value.", Access.Twig, Requirement.MayBeMissing);
    }
    /// <inheritdoc/>
    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddGeneric("Mean", "Mn", "Weighted average of collection.");
    }
    /// <inheritdoc/>
    protected override void Process(IDataAccess access)
    {
        access.GetITwig(0, out var values);
        access.GetTwig(1, out Twig<double>? weights);
        // No values means no output and no error.
        if(values.LeafCount == 0) return;
        // Without weights every value gets weight 1, which reduces this to the plain mean.
        if(weights is null || weights.LeafCount == 0)
        {
            weights = Garden.TwigFromOneValue(1.0);
            weights = weights.Expand(values.LeafCount, ExpandMethod.Wrap);
        }
        else if(weights.LeafCount != values.LeafCount)
        {
            access.AddError("Mismatched Inputs", "There must be an equal amount of weights and values.");
            return;
        }
        var unifier = TypeUnification.TowardsVector();
        var realWeights = new List<double>();
        for (var i = 0; i < values.LeafCount; i++)
        {
            // A null in either twig drops the pair, so the two index sequences stay aligned.
            if (values.NullAt(i) || weights.NullAt(i))
                continue; // Skip null entries.
            var value = values.ItemAt(i);
            var weight = weights.ItemAt(i);
            // Dropping zero and NaN weights keeps realWeights in step with the unifier; a value
            // with such a weight never reaches the unifier at all.
            if (weight == 0 || double.IsNaN(weight))
                continue; // Ignore zero weights.
            // A weight is stored only when its value is accepted, so realWeights[i] always matches
            // the i-th unified value.
            if (unifier.AddValue(values.ItemAt(i)))
            {
                realWeights.Add(weight);
            }
            else
            {
                var tn = Naming.Format(value.GetType());
                access.AddError("Invalid data type.", $"Values of type '{tn}' are not handled.");
            }
        }
        if (unifier.Count == 0)
        {
            access.AddError("Empty data set.", "Empty collections do not have meaningful averages.");
            return;
        }
        // The sum can be near zero with nonzero weights of mixed sign, e.g. 2 and -2; the division
        // by it is refused below 1E-16.
        var sum = realWeights.Sum();
        if (Math.Abs(sum) < 1E-16)
        {
            access.AddError("Invalid Weighting", "The weights must add up to a value other than zero.");
            return;
        }
        if (unifier.UnitType == typeof(int))
        {
            // Passing 1 / sum as a factor gives sum(v*w)/sum(w); e.g. values 1 and 3 with weights
            // 1 and 3 give (1 + 9) * 0.25 = 2.5.
            access.SetItem(0, Mean(unifier.Values.ToArray().Convert(x => (double)(int)x), realWeights, 1 / sum));
        }
        else if (unifier.UnitType == typeof(BigInteger))
        {
            access.SetItem(0, Mean(unifier.Values.ToArray().Convert(x => (double)(BigInteger)x), realWeights, 1 / sum));
        }
        else if (unifier.UnitType == typeof(double))
        {
            access.SetItem(0, Mean(unifier.Values.ToArray().Convert(x => (double)x), realWeights, 1 / sum));
        }
        else if (unifier.UnitType == typeof(Complex))
        {
            access.SetItem(0, Mean(unifier.Values.ToArray().Convert(x => (Complex)x), realWeights, 1 / sum));
        }
        else if (unifier.UnitType == typeof(Point3d))
        {
            access.SetItem(0, Mean(unifier.Values.ToArray().Convert(x => (Point3d)x), realWeights, 1 / sum));
        }
        else if (unifier.UnitType == typeof(Vector3d))
        {
            access.SetItem(0, Mean(unifier.Values.ToArray().Convert(x => (Vector3d)x), realWeights, 1 / sum));
        }
        else
        {
            var tn = Naming.Format(unifier.UnitType);
            access.AddError("Unknown data type.", $"Unknown data type for mean calculation: {tn}");
        }
    }
    /// <summary>
    /// Computes the mean of a collection of values.
    /// </summary>
    /// <param name="values">Value collection.</param>
    /// <param name="weights">Value weights collection.</param>
    /// <param name="factor">Scalar for final division.</param>
    /// <returns>Weighted mean of the collection.</returns>
    private static double Mean(double[] values, List<double> weights, double factor)
    {
        double result = 0;
        for (var i = 0; i < values.Length; i++)
        {
            var sample = values[i] * weights[i] * factor;
            result += sample;
        }

        return result;
    }
    /// <summary>
    /// Computes the mean of a collection of values.
    /// </summary>
    /// <param name="values">Value collection.</param>
    /// <param name="weights">Value weights collection.</param>
    /// <param name="factor">Scalar for final division.</param>
    /// <returns>Weighted mean of the collection.</returns>
    private static Complex Mean(Complex[] values, List<double> weights, double factor)
    {
        var result = Complex.Zero;
        for (var i = 0; i < values.Length; i++)
        {
            var sample = values[i] * weights[i] * factor;
            result += sample;
        }

        return result;
    }
    /// <summary>
    /// Computes the mean of a collection of values.
    /// </summary>
    /// <param name="values">Value collection.</param>
    /// <param name="weights">Value weights collection.</param>
    /// <param name="factor">Scalar for final division.</param>
    /// <returns>Weighted mean of the collection.</returns>
    private static Point3d Mean(Point3d[] values, List<double> weights, double factor)
    {
        // Starts at the origin so that adding the scaled points adds up coordinates; this works
        // only because the weights times the factor sum to 1.
        var result = Point3d.Origin;
        for (var i = 0; i < values.Length; i++)
        {
            var sample = values[i] * weights[i] * factor;
            result += sample;
        }

        return result;
    }
    /// <summary>
    /// Computes the mean of a collection of values.
    /// </summary>
    /// <param name="values">Value collection.</param>
    /// <param name="weights">Value weights collection.</param>
    /// <param name="factor">Scalar for final division.</param>
    /// <returns>Weighted mean of the collection.</returns>
    private static Vector3d Mean(Vector3d[] values, List<double> weights, double factor)
    {
        var result = Vector3d.Zero;
        for (var i = 0; i < values.Length; i++)
        {
            var sample = values[i] * weights[i] * factor;
            result += sample;
        }

        return result;
    }
}
