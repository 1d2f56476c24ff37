/*
 * Averages a twig of mixed numeric or geometric values and reports a confidence region for the
 * true mean. Process unifies the non-null inputs into one unit type and branches on that type to
 * pick the matching Maths.Mean overload. It then splits the values into one double sequence per
 * axis for the region. TryInterval builds a single interval per axis and turns a refused sample
 * set into a remark, while SetInterval, SetRectangle and SetBox combine one, two or three such
 * intervals into an interval, a WorldXY rectangle or a WorldXY box on output 1.
 */
namespace MathsComponents.Statistics;

using BigInteger = System.Numerics.BigInteger;
using Complex = System.Numerics.Complex;
using Grasshopper2.Types;
using static Grasshopper2.Maths;
using Sampling = Grasshopper2.Maths.Sampling;

/// <summary>
/// Computes the average of several values.
/// </summary>
[IoId("00000000-99C2-4FA8-89A5-C05F2A1314D3")]
[Author("ObleDor")]
public sealed class Mean : Component
{
    /// <summary>
    /// Creates a new instance of <see cref="Mean"/>.
    /// </summary>
    public Mean()
        : base(new Nomen("Mean", "Compute the average of a collection of values.", "Maths", "Statistics",2,Rank.Important))
    { }
    /// <summary>
    /// Deserializes an instance from ghio.
    /// </summary>
    public Mean(IReader reader)
        : base(reader)
    { }
    /// <inheritdoc/>
    protected override void AddInputs(InputAdder inputs)
    {
        inputs.AddGeneric("Values", "Vl", "Collection of values.", Access.Twig);
        // The algorithm input defaults to the default MeanKind value and is read back at index 1
        // as a MeanKind.
        inputs.AddInteger("Algorithm", "Al", "Mean algorithm.").SetEnum(default(MeanKind));
        // Confidence defaults to 0.95, entered as the decimal 95/100M, with the slider bounded to
        // 0 and 1.
        inputs.AddNumber("Confidence level", "Cl", "The confidence level, or desired likelihood of the confidence " +
            "region containing the true mean.", new UiNumber(3, 95 / 100M, lower: 0, upper: 1));
    }
    /// <inheritdoc/>
    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddGeneric("Mean", "Mn", "Average of collection.");
        outputs.AddGeneric("Confidence", "Cf",
            "Confidence region for the true mean. An interval for numbers, a rectangle for complex numbers, and a box for points and vectors.");
    }
    /// <inheritdoc/>
    protected override void Process(IDataAccess access)
    {
        access.GetITwig(0, out var src);
        access.GetItem<MeanKind>(1, out var kind);
        access.GetItem(2, out double confidence);
        access.VerifyDomain(confidence, (0, 1), "Confidence level");
        var unifier = TypeUnification.TowardsVector();
        // Nulls are skipped. A value the unifier rejects raises an error, but the loop goes on, so
        // the mean is still computed from the accepted values.
        foreach (var value in src.NonNullItems)
        {
            if(!unifier.AddValue(value))
            {
                var tn = Naming.Format(value.GetType());
                access.AddError("Invalid data type.", $"Values of type '{tn}' are not handled.");
            }
        }
        // When every item was null or rejected there is nothing to average, so both outputs stay
        // unset.
        if(unifier.Count == 0)
        {
            access.AddError("Empty data set.", "Empty collections do not have meaningful averages.");
            return;
        }
        if(unifier.UnitType == typeof(int))
        {
            var values = unifier.ToArray<int>(true);
            access.SetItem(0, Maths.Mean(kind, values));
            // Integer values are widened to double only for the interval; the mean itself is taken
            // over the int array.
            SetInterval(access, kind, confidence, values.Select(value => (double)value));
        }
        else if(unifier.UnitType == typeof(BigInteger))
        {
            var values = unifier.ToArray<BigInteger>(true);
            access.SetItem(0, Maths.Mean(kind, values));
            SetInterval(access, kind, confidence, values.Select(value => (double)value));
        }
        else if(unifier.UnitType == typeof(double))
        {
            var values = unifier.ToArray<double>(true);
            access.SetItem(0, Maths.Mean(kind, values));
            SetInterval(access, kind, confidence, values);
        }
        else if(unifier.UnitType == typeof(Complex))
        {
            var values = unifier.ToArray<Complex>(true);
            access.SetItem(0, Maths.Mean(kind, values));
            // The real and imaginary parts get independent intervals, which form the x and y sides
            // of the rectangle.
            SetRectangle(access, kind, confidence, values.Select(value => value.Real), values.Select(value => value.Imaginary));
        }
        else if(unifier.UnitType == typeof(Point3d))
        {
            var values = unifier.ToArray<Point3d>(true);
            access.SetItem(0, Maths.Mean(kind, values));
            SetBox(access, kind, confidence, values.Select(value => value.X), values.Select(value => value.Y), values.Select(value => value.Z));
        }
        else if(unifier.UnitType == typeof(Vector3d))
        {
            var values = unifier.ToArray<Vector3d>(true);
            access.SetItem(0, Maths.Mean(kind, values));
            SetBox(access, kind, confidence, values.Select(value => value.X), values.Select(value => value.Y), values.Select(value => value.Z));
        }
        else
        {
            // Reached when the unifier settles on a type that none of the branches above handle,
            // so the region output stays unset as well.
            var tn = Naming.Format(unifier.UnitType);
            access.AddError("Unknown data type.", $"Unknown data type for mean calculation: {tn}");
        }
    }
    /// <summary>
    /// Any ArgumentException from Sampling.MeanInterval is caught. A sample set it refuses
    /// therefore leaves the region output empty with a remark, while the mean at index 0 has
    /// already been set.
    /// </summary>
    private static bool TryInterval(IDataAccess access, MeanKind kind, double confidence, IEnumerable<double> values,
        out Interval interval)
    {
        try
        {
            interval = Sampling.MeanInterval(kind, values, confidence);
            return true;
        }
        catch(ArgumentException error)
        {
            interval = Interval.Unset;
            access.AddRemark("No confidence region.", error.Message);
            return false;
        }
    }
    private static void SetInterval(IDataAccess access, MeanKind kind, double confidence, IEnumerable<double> values)
    {
        if(TryInterval(access, kind, confidence, values, out var interval))
        {
            access.SetItem(1, interval);
        }
    }
    private static void SetRectangle(IDataAccess access, MeanKind kind, double confidence, IEnumerable<double> real,
        IEnumerable<double> imaginary)
    {
        // The && short-circuits, so when the real interval fails the imaginary one is not
        // attempted and only one remark is raised.
        if(TryInterval(access, kind, confidence, real, out var xi) &&
            TryInterval(access, kind, confidence, imaginary, out var yi))
        {
            access.SetItem(1, new Rectangle3d(Plane.WorldXY, xi, yi));
        }
    }
    private static void SetBox(IDataAccess access, MeanKind kind, double confidence, IEnumerable<double> xs,
        IEnumerable<double> ys, IEnumerable<double> zs)
    {
        // As with the rectangle, the first failing axis stops the chain, because the box needs all
        // three intervals.
        if(TryInterval(access, kind, confidence, xs, out var xi) &&
            TryInterval(access, kind, confidence, ys, out var yi) &&
            TryInterval(access, kind, confidence, zs, out var zi))
        {
            access.SetItem(1, new Box(Plane.WorldXY, xi, yi, zi));
        }
    }
}
