using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Types.Functions.Bundles;
using Grasshopper.UI;
using GrasshopperIO;
using Rhino.Geometry;
namespace Grasshopper.Types.Functions.Standard
{
    [IoId("00000000-5AFD-4564-801D-2E88448EFEA3")]
    public sealed class SequenceFunction : FunctionWithCaching
    {
        /// <summary>
        /// The part after "//" is the description shown for this type; the part before it is the
        /// name path.
        /// </summary>
        internal static readonly Nomen _name = "Functions.Standard.Sequence//" +
            "A consecutive sequence of functions.";
        readonly double[] _boundaries;
        readonly Function[] _functions;
        Line[] _asymptotes;
        (double X, int I) _last = (double.NaN, -1);

        /// <summary>Initialises a new instance of the <see cref="SequenceFunction"/>
        /// class from a collection of X-domain boundary parameters and a
        /// collection of Y functions, determining the 1 : n ratio of
        /// boundaries : y functions (i.e. the number of boundaries has to be
        /// one less than the number of functions).<br />
        /// For example, 5 functions would require 4 boundaries.
        /// </summary>
        /// <exception cref="ArgumentNullException">boundaries is null
        /// -or-<br/>functions is null</exception>
        /// <exception cref="ArgumentException">boundary count is not one less
        /// than function count -or-<br />boundary parameters must be strictly
        /// increasing, i.e. no duplicate values
        /// -or-<br />functions may not contain null values</exception>
        public SequenceFunction(
            IEnumerable<double> boundaries, IEnumerable<Function> functions)
            : base(_name)
        {
            if (boundaries == null)
                throw new ArgumentNullException(nameof(boundaries));
            if (functions == null)
                throw new ArgumentNullException(nameof(functions));

            // The inputs are copied into arrays so that later changes to the caller's collections
            // cannot break the checks below.
            _boundaries = boundaries.ToArray();
            _functions = functions.ToArray();
            if (_boundaries.Length != _functions.Length - 1)
                throw new ArgumentException("The boundary count must be one " +
                    "less than the function count.");
            // Strictly increasing boundaries let Index stop at the first boundary that is not
            // below x.
            for (var i = 1; i < _boundaries.Length; i++)
                if (_boundaries[i] <= _boundaries[i - 1])
                    throw new ArgumentException(
                        "Boundary parameters must be strictly increasing.");
            for (var i = 0; i < _functions.Length; i++)
                if (_functions[i] == null)
                    throw new ArgumentException(
                        "Function collection may not contain null values.");
        }

        /// <summary>Reads a <see cref="SequenceFunction"/> from an instance of
        /// <see cref="IReader"/>.</summary>
        public SequenceFunction(IReader reader)
            : base(_name)
        {
            // Only the boundaries are stored as an array, so the function count is derived as one
            // more than the boundary count, matching the constructor's 1 : n rule.
            _boundaries = reader.Number64Array("b");
            _functions = new Function[_boundaries.Length + 1];
            for (var i = 0; i < _functions.Length; i++)
                _functions[i] = reader.Storable<Function>(new Name("f", i));
        }

        public override void Store(IWriter writer)
        {
            // Functions are written under indexed names "f0", "f1", and so on, in order, and the
            // reader expects the same order.
            writer.Number64Array("b", _boundaries);
            for (var i = 0; i < _functions.Length; i++)
                writer.Storable(new Name("f", i), _functions[i]);
        }

        public override Line[] Asymptotes()
        {
            // Computed once and cached, because the function array cannot be replaced after
            // construction.
            if (_asymptotes == null)
            {
                var lines = new List<Line>();
                foreach (var t in _functions)
                    lines.AddRange(t.Asymptotes() ?? new Line[0]);
                _asymptotes = lines.ToArray();
            }

            return _asymptotes;
        }

        /// <summary>
        /// Returns the index of the function that covers x, or -1 for NaN. A value exactly on a
        /// boundary belongs to the function on its right. For example, with boundaries {0, 1} and
        /// x = 1, the result is 2.
        /// </summary>
        internal int Index(double x)
        {
            if (double.IsNaN(x))
                return -1;

            var n = _functions.Length;
            if (n == 1)
                return 0;
            if (x < _boundaries[0])
                return 0;
            if (x >= _boundaries[n - 2])
                return n - 1;
            // The last interior lookup is cached, so repeated queries at the same x skip the scan.
            // The cache is mutable state, so concurrent callers share it.
            var (x0, i0) = _last;
            if (x.Equals(x0))
                return i0;
            // The range checks above guarantee that x lies between the first and last boundary, so
            // the scan only needs the interior indices.
            for (var i = 1; i < n - 1; i++)
                if (_boundaries[i] > x)
                {
                    _last = (x, i);
                    return i;
                }

            return -1;
        }

        internal Function FunctionAt(double x)
        {
            var index = Index(x);
            return index < 0 ? null : _functions[index];
        }

        public override double Y(double x)
        {
            var f = FunctionAt(x);
            return f == null ? double.NaN : f.Y(x);
        }
    }

    [IoId("00000000-7011-4A27-AEF1-C74EE32FF6B3")]
    internal sealed class SequenceDerivative :
        FunctionF<SequenceFunction>
    {
        public SequenceDerivative(SequenceFunction f)
            : base(new Nomen("", "", null, null, 0, Rank.Normal, null), f) { }

        public SequenceDerivative(IReader reader) : base(reader) { }

        /// <summary>
        /// Each point uses the derivative of whichever function is active there. Any jump at a
        /// boundary is not represented.
        /// </summary>
        public override double Y(double x)
        {
            Function f = F.FunctionAt(x);
            return f == null
                ? double.NaN
                : f.Derivative.Y(x);
        }
    }
}
