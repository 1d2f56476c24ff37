/*
 * Interpolates a curve through handles. It sorts them, cuts them into runs at each non-natural
 * handle, and fits each run with MathNet.Numerics, then adds a linear piece before the first
 * handle and after the last. _transitions holds the x value at each run boundary, and _splines
 * holds one more piece than there are transitions, so SplineAt can pick the piece for any x by
 * binary search. Y, SplineDerivative and SplineDoubleDerivative all go through SplineAt and read
 * value, slope and second derivative from the same piece.
 */
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.Interpolation;
using Rhino.Geometry;

namespace Grasshopper2.Types.Functions.Standard
{
    [IoId("00000000-59D4-4406-B76E-61C85EE1CBD3")]
    public class SplineFunction : FunctionWithCaching
    {
        static readonly Nomen _nomen = new Nomen(
          "Spline", "An interpolation through a set of spline handles.", "Functions", "Piecewise", 2, Rank.Important);

        /// <summary>
        /// With two or more handles, Runs sorts this array in place, so index 0 and Last() refer to
        /// the first and last handles in sorted order.
        /// </summary>
        readonly SplineHandle[] _handles;
        /// <summary>
        /// Leading line, one piece per run, then trailing line.
        /// </summary>
        readonly IInterpolation[] _splines;
        readonly double[] _transitions;

        /// <summary>
        /// Default: smooth ends at (0,0) and (1,1) with a natural handle between. Runs yields one
        /// run for these, which is fitted as a single cubic.
        /// </summary>
        public SplineFunction()
          : this(new[]
          {
            SplineHandle.CreateSmooth(new Point2d(0, 0), new Vector2d(0.5, 0)),
            SplineHandle.CreateNatural(new Point2d(0.5, 0.5)),
            SplineHandle.CreateSmooth(new Point2d(1, 1), new Vector2d(0.5, 0))
          })
        {
        }


        public SplineFunction(IEnumerable<SplineHandle> handles)
          : base(_nomen)
        {
            if (handles is null) throw new ArgumentNullException(nameof(handles));
            _handles = handles.ToArray();
            if (_handles.Length == 0)
                throw new ArgumentException("Grip collection must contain at least one grip.");

            var splines = new List<IInterpolation>();
            var trans = new List<double>();
            // A single handle yields no run, just one transition and the two end lines.
            if (_handles.Length == 1)
                trans.Add(_handles[0].Point.X);
            else
            {
                foreach (var run in Runs(_handles))
                {
                    // Consecutive runs share a handle, so only each run's end x is added after the
                    // first. For example, runs [h0..h2] and [h2..h4] give the transitions h0.X,
                    // h2.X and h4.X.
                    if (trans.Count == 0) trans.Add(run[0].Point.X);
                    trans.Add(run.Last().Point.X);
                    splines.Add(Spline(run));
                }
            }

            var start = _handles[0].Linear0;
            var end = _handles.Last().Linear1;

            // A natural end continues the fitted run's slope as the two-point line through (x, y)
            // and (x + 1, y + slope).
            if (_handles[0].Type == HandleType.Natural && splines.Count > 0)
            {
                var x = _handles[0].Point.X;
                var y = splines[0].Interpolate(x);
                var e = splines[0].Differentiate(x);
                start = LinearSpline.InterpolateSorted(new[] { x, x + 1 }, new[] { y, y + e });
            }

            if (_handles.Last().Type == HandleType.Natural && splines.Count > 0)
            {
                var x = _handles.Last().Point.X;
                var y = splines.Last().Interpolate(x);
                var e = splines.Last().Differentiate(x);
                end = LinearSpline.InterpolateSorted(new[] { x, x + 1 }, new[] { y, y + e });
            }

            // Wrapping the run pieces puts the end lines at index 0 and at index
            // transitions.Length, the indexes SplineAt returns outside the range.
            splines.Insert(0, start);
            splines.Add(end);

            _splines = splines.ToArray();
            _transitions = trans.ToArray();
        }

        public SplineFunction(IReader reader) : base(reader)
        {

        }

        public override FunctionUi Ui => new SplineFunctionUi(this);

        public IEnumerable<SplineHandle> Handles => _handles;

        /// <summary>
        /// Splits arrays of splines handles wherever the type is smooth.
        /// </summary>
        private static IEnumerable<SplineHandle[]> Runs(SplineHandle[] handles)
        {
            //Ensure they are in the right order.
            Array.Sort(handles);

            var run = new List<SplineHandle>(handles.Length);
            for (int i = 0; i < handles.Length; i++)
            {
                var h = handles[i];
                run.Add(h);
                // A non-natural handle closes the current run and opens the next, so the two runs
                // share it. For example, the types smooth, natural, smooth, natural, smooth yield
                // [0,1,2] and [2,3,4].
                if (run.Count != 1 && h.Type != HandleType.Natural)
                {
                    yield return run.ToArray();
                    run.Clear();
                    run.Add(h);
                }
            }

            // A lone carried-over handle is dropped; only a leftover run of two or more handles is
            // emitted.
            if (run.Count > 1)
                yield return run.ToArray();
        }

        private static IInterpolation Spline(SplineHandle[] handles)
        {
            var x = handles.Convert(_ => _.Point.X);
            var y = handles.Convert(_ => _.Point.Y);

            // Two natural handles give a straight segment with no slope constraints.
            if (handles.Length == 2 && handles[0].Type == HandleType.Natural && handles[1].Type == HandleType.Natural)
                return LinearSpline.InterpolateSorted(x, y);

            double der1 = 0, der2 = 0;
            var ck1 = SplineBoundaryCondition.Natural;
            var ck2 = SplineBoundaryCondition.Natural;

            // The run's first handle fixes the outgoing slope (Derivative1), and its last handle
            // fixes the incoming slope (Derivative0).
            if (handles[0].Type != HandleType.Natural)
            {
                ck1 = SplineBoundaryCondition.FirstDerivative;
                der1 = handles[0].Derivative1;
            }

            var lastIndex = handles.Length - 1;
            if (handles[lastIndex].Type != HandleType.Natural)
            {
                ck2 = SplineBoundaryCondition.FirstDerivative;
                der2 = handles[lastIndex].Derivative0;
            }

            return CubicSpline.InterpolateBoundariesSorted(x, y, ck1, der1, ck2, der2);
        }

        /// <summary>
        /// Below the first transition and from the last transition on, the end lines are used. In
        /// between, BinarySearch returns the index of an exact hit or the complement of the next
        /// larger transition; both select the run ending there. With transitions [0, 1, 2] and x =
        /// 1.5, the search returns ~2, so piece 2, covering 1 to 2, is chosen.
        /// </summary>
        internal IInterpolation SplineAt(double x)
        {
            var tc = _transitions.Length;

            if (x <= _transitions[0])
                return _splines[0];

            if (x >= _transitions[tc - 1])
                return _splines[tc];

            var index = Array.BinarySearch(_transitions, x);

            if (index < 0)
                //It wasn't found - return the bitwise complement of the next larger element.
                //That should be the region required.
                index = ~index;

            return _splines[index];
        }

        public override double Y(double x)
        {
            return SplineAt(x).Interpolate(x);
        }

        /// <summary>
        /// The derivative keeps this spline and differentiates whichever piece SplineAt picks.
        /// </summary>
        protected override Function EmitDerivative()
        {
            return new SplineDerivative(this);
        }

        /// <summary>
        /// The x range spans the first to the last handle, and AutoCoDomain derives the y range
        /// over that span.
        /// </summary>
        public override void DomainEstimate(out double x0, out double x1, out double y0, out double y1)
        {
            x0 = _handles[0].Point.X;
            x1 = _handles.Last().Point.X;
            AutoCoDomain(x0, x1, out y0, out y1, 100);
        }
    }

    [IoId("00000000-a11c-44d9-8194-e24ec78d6f45")]
    class SplineDerivative : FunctionF<SplineFunction>
    {
        public SplineDerivative(SplineFunction f) : base(new Nomen("Splineʹ", "Derivative of Spline function."), f)
        {
        }

        public SplineDerivative(IReader reader) : base(reader)
        {
        }

        /// <summary>
        /// On the end lines, this gives their constant slope.
        /// </summary>
        public override double Y(double x)
        {
            return F.SplineAt(x).Differentiate(x);
        }

        protected override Function EmitDerivative()
        {
            return new SplineDoubleDerivative(F);
        }
    }

    [IoId("00000000-a1b5-4e56-ac8b-79668c3124ad")]
    class SplineDoubleDerivative : FunctionF<SplineFunction>
    {
        public SplineDoubleDerivative(SplineFunction f) : base(new Nomen("Splineʺ", "Second derivative of Spline function."), f)
        {
        }

        public SplineDoubleDerivative(IReader reader) : base(reader)
        {
        }

        public override double Y(double x)
        {
            // Zero on the linear end pieces.
            return F.SplineAt(x).Differentiate2(x);
        }
    }
}
