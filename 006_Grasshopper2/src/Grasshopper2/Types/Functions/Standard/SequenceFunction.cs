using System;
using System.Collections.Generic;
using System.Linq;
using GrasshopperIO;

namespace Grasshopper2.Types.Functions.Standard;

/// <summary>
/// A piecewise function defined by a sequence of functions divided at critical points.
/// </summary>
[IoId("00000000-5AFD-4564-801D-2E88448EFEA3")]
public sealed class SequenceFunction : FunctionWithCaching
{
    /// <summary>
    /// The text before the double slash reads as a dotted key and the text after it as the
    /// description; the split is kept as written.
    /// </summary>
    internal static readonly UI.Nomen _name = "Functions.Standard.Sequence//A consecutive sequence of functions.";

    private readonly double[] _boundaries;
    private readonly Function[] _functions;
    private Rhino.Geometry.Line[]? _asymptotes;
    private (double, int) _last = (double.NaN, -1);

    // ========================================
    // CTOR
    // ========================================
    /// <summary>
    /// Initializes a new instance of the <see cref="SequenceFunction"/> class.
    /// </summary>
    /// <param name="boundaries">A collection of domain parameters defining the boundaries between functions.</param>
    /// <param name="functions">A collection of functions.</param>
    /// <exception cref="ArgumentNullException"> The functions or boundaries collections were null.</exception>
    /// <exception cref="ArgumentException">The boundaries collection did not contain one less item than the functions collection,
    /// or the boundaries were not increasing values, or the collection contained a null value.</exception>
    public SequenceFunction(IEnumerable<double> boundaries, IEnumerable<Function> functions)
      : base(_name)
    {
        if (boundaries is null) throw new ArgumentNullException(nameof(boundaries));
        if (functions is null) throw new ArgumentNullException(nameof(functions));

        // Both inputs are copied to arrays so that later changes to the caller's collections
        // cannot break the checks below.
        _boundaries = boundaries.ToArray();
        _functions = functions.ToArray();

        // With n functions there are n − 1 boundaries, for example three functions split at 0 and
        // 5. A single function needs an empty boundary collection.
        if (_boundaries.Length != _functions.Length - 1)
            throw new ArgumentException("The boundary count must be one less than the function count.");

        // Strictly increasing boundaries let the lookup in Index scan in order and take the first
        // boundary it meets.
        for (var i = 1; i < _boundaries.Length; i++)
            if (_boundaries[i] <= _boundaries[i - 1])
                throw new ArgumentException("Boundary parameters must be strictly increasing.");

        for (var i = 0; i < _functions.Length; i++)
            if (_functions[i] is null)
                throw new ArgumentException("Function collection may not contain null values.");
    }

    /// <summary>
    /// Deserialization constructor.
    /// </summary>
    public SequenceFunction(IReader reader)
      : base(_name)
    {
        // Only the boundaries are stored as a count, so the function count is derived as one more
        // than the boundary count. This must mirror the layout written by Store.
        _boundaries = reader.Number64Array("b");
        _functions = new Function[_boundaries.Length + 1];
        // Each function is keyed by "f" and its position, so the order of the sequence is
        // preserved across save and load.
        for (var i = 0; i < _functions.Length; i++)
            _functions[i] = reader.Storable<Function>(new Name("f", i));
    }

    /// <inheritdoc/>
    public override void Store(IWriter writer)
    {
        writer.Number64Array("b", _boundaries);
        // The keys here must match the ones the deserialization constructor reads, in the same
        // order.
        for (var i = 0; i < _functions.Length; i++)
            writer.Storable(new Name("f", i), _functions[i]);
    }

    /// <inheritdoc/>
    public override Rhino.Geometry.Line[] Asymptotes()
    {
        // The asymptote list is built once and reused, since the functions are readonly. Any
        // function returning null contributes no lines.
        if (_asymptotes is null)
        {
            var lines = new List<Rhino.Geometry.Line>();
            foreach (var f in _functions)
                lines.AddRange(f.Asymptotes() ?? Array.Empty<Rhino.Geometry.Line>());
            _asymptotes = lines.ToArray();
        }

        return _asymptotes;
    }

    /// <summary>
    /// Returns the position of the function that owns x, or −1 for NaN. Values below the first
    /// boundary go to the first function, and values at or beyond the last boundary go to the last
    /// one.
    /// </summary>
    internal int Index(double x)
    {
        if (double.IsNaN(x))
            return -1;

        var count = _functions.Length;
        // A single function has no boundaries, so the boundary checks below must not run.
        if (count == 1)
            return 0;

        if (x < _boundaries[0])
            return 0;

        if (x >= _boundaries[count - 2])
            return count - 1;

        // The single-entry cache is read into a local so that its value and index come from the
        // same pair.
        var last = _last;
        if (x.Equals(last.Item1))
            return last.Item2;

        // Only interior boundaries are scanned, because the first and last were settled above. For
        // boundaries {0, 5, 9} and x = 3, i = 1 is returned.
        for (var i = 1; i < count - 1; i++)
        {
            if (_boundaries[i] > x)
            {
                // The result is remembered so that repeated evaluation at the same x skips the
                // scan.
                _last = (x, i);
                return i;
            }
        }

        return -1;
    }

    internal Function? FunctionAt(double x)
    {
        var index = Index(x);
        return index < 0 ? null : _functions[index];
    }

    /// <inheritdoc/>
    public override double Y(double x)
    {
        // Unresolved positions (NaN input) evaluate to NaN rather than throwing.
        var function = FunctionAt(x);
        return function is null ? double.NaN : function.Y(x);
    }
}

/// <summary>
/// The derivative of a <see cref="SequenceFunction"/>.
/// </summary>
[IoId("00000000-7011-4A27-AEF1-C74EE32FF6B3")]
internal sealed class SequenceDerivative : FunctionF<SequenceFunction>
{
    public SequenceDerivative(SequenceFunction f) : base(new UI.Nomen(string.Empty, string.Empty), f) { }

    public SequenceDerivative(IReader reader) : base(reader) { }

    public override double Y(double x)
    {
        // The derivative follows the same piece lookup as the function itself, so the slope at a
        // boundary comes from the piece that owns that x.
        var function = F.FunctionAt(x);
        return function is null ? double.NaN : function.Derivative.Y(x);
    }
}
