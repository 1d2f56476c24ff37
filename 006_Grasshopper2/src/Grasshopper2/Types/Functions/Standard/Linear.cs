/*
 * Defines the straight line y = A·x + B, with A as the slope and B as the intercept, together with
 * its graph editor. The function writes its own notation, returns a constant as its derivative and
 * a linear or quadratic polynomial as its integral. It also exposes its coefficients in ascending
 * order through IPolynomial. LinearFunctionUi places two draggable vertices on the line at x = 0
 * and x = 1, and a rebuilt function is fitted through their current locations by FromPoints. The
 * same two vertices drive the distance and projection queries and the single clipped segment drawn
 * in the graph.
 */
using System.Collections.Generic;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI;
using GrasshopperIO;
using MathNet.Numerics;
using Rhino.Geometry;
using System;
using System.Linq;

namespace Grasshopper2.Types.Functions.Standard
{
    [IoId("00000000-1F4C-4573-BAFE-B7AD1161B98A")]
    public class LinearFunction : FunctionAB, IPolynomial
    {
        static readonly Nomen _nomen = new Nomen(
            name: "Linear",
            info: "A linear mapping from $x$ to $y$.",
            chapter: "Functions",
            section: "Polynomial",
            rank: Rank.Important);


        public LinearFunction()
            : this(1, 0) { }
        public LinearFunction(double slope, double intercept)
            : base(_nomen, slope, intercept) { }


        public LinearFunction(IReader reader)
            : base(reader) { }


        /// <summary>
        /// Fits the line through two points. Sorting them by X leaves the slope unchanged but fixes
        /// the order of the subtraction. For (0, 1) and (2, 5) the slope is 4 / 2 = 2 and the
        /// intercept is 1 − 2·0 = 1.
        /// </summary>
        public static LinearFunction FromPoints(Point2d a, Point2d b)
        {
            if (a.X > b.X)
                Maths.Swap(ref a, ref b);

            double ax = a.X, ay = a.Y, bx = b.X, by = b.Y;

            double slope = double.NaN, intercept = double.NaN;

            // Points that share an X give a vertical line, which no y = A·x + B can express, so a
            // function with NaN slope and intercept is returned.
            if (Math.Abs(ax - bx) < 1e-64)
                return new LinearFunction(slope, intercept);

            try
            {
                slope = (by - ay) / (bx - ax);
                intercept = ay - slope * ax;
            }
            catch { }

            return new LinearFunction(slope, intercept);
        }

        public override string Notation
        {
            get
            {
                string a = string.Empty;
                // A slope of −1 shows as a bare minus sign and a slope of 1 as nothing. Any other
                // non-zero slope shows as its number followed by a multiplication dot.
                if (A.Equals(-1.0))
                    a = "-";
                else if (!A.Equals(0.0))
                {
                    if (!A.Equals(1.0))
                        a = Num(A, false, false) + "·";
                }

                // A zero slope reduces the notation to the intercept alone.
                if (A.Equals(0.0))
                    return Num(B, false, false);

                return a + "x" + Num(B, true, true);
            }
        }


        public override FunctionUi Ui => new LinearFunctionUi(this);


        public override double Y(double x) => (A * x) + B;

        protected override Function EmitDerivative() => new ScalarFunction(A);
        protected override Function EmitIntegral()
        {
            // The integral of a constant B is B·x, which is still linear.
            if (A.Equals(0d))
                return new LinearFunction(B, 0d);

            // MathNet polynomials list coefficients from the constant term upward, so B + A·x
            // integrates to 0 + B·x + (A/2)·x². For A = 2 and B = 1 that is [0, 1, 1].
            var coefficients = new MathNet.Numerics.Polynomial(B, A).Integrate().Coefficients;
            return new PolynomialFunction(coefficients);
        }


        /// <summary>
        /// Constant first, the same ascending order used for the MathNet polynomial in
        /// EmitIntegral.
        /// </summary>
        double[] IPolynomial.Coefficients => new double[] { B, A };
    }

    [IoId("00000000-0db5-431d-b029-24eca4d4b75f")]
    internal class LinearFunctionUi : FunctionUi<LinearFunction>
    {
        public LinearFunctionUi(LinearFunction function)
            : base(function, AbstractIcon.FromName(nameof(LinearFunction)))
        {
            Arguments.AddVector(0, new Nomen("A", "First coincidence vertex."), new Point2d(0, function.Y(0)));
            Arguments.AddVector(1, new Nomen("B", "Second coincidence vertex."), new Point2d(1, function.Y(1)));
        }
        public LinearFunctionUi(IReader reader)
            : base(reader) { }


        protected override LinearFunction CreateFromArguments()
        {
            var aV = Arguments.FindVector(0);
            var bV = Arguments.FindVector(1);
            return LinearFunction.FromPoints(aV.Location, bV.Location);
        }

        Line ToLine()
        {
            var aV = Arguments.FindVector(0);
            var bV = Arguments.FindVector(1);
            var a = aV.Location;
            var b = bV.Location;

            return new Line(a.X, a.Y, 0, b.X, b.Y, 0);
        }

        /// <summary>
        /// Distances and projections use the infinite line through both vertices, not only the
        /// segment between them.
        /// </summary>
        public override double EstimateDistance(Point2d locus, double radius) => ToLine().DistanceTo(new Point3d(locus.X, locus.Y, 0), false);
        public override Point2d EstimateProjection(Point2d locus, double radius)
        {
            var p = ToLine().ClosestPoint(new Point3d(locus.X, locus.Y, 0), false);
            return new Point2d(p.X, p.Y);
        }

        protected override IEnumerable<Point2d[]> GraphSegments(FunctionGraphics graphics)
        {
            var function = Func;

            double xMin = graphics.Frame.X.Min, xMax = graphics.Frame.X.Max;
            // Narrows the drawn x range to where the line stays inside the frame vertically. With
            // x in [−10, 10], y in [−5, 5], A = 2 and B = 0, xMin becomes −2.5 and xMax becomes
            // 2.5. Slopes within 0.0001 of zero keep the full x range.
            if (function.A > 0.0001)
            {
                xMin = Math.Max(xMin, (graphics.Frame.Y.Min - function.B) / function.A);
                xMax = Math.Min(xMax, (graphics.Frame.Y.Max - function.B) / function.A);
            }
            else if (function.A < -0.0001)
            {
                // A falling line meets the top edge at its left end and the bottom edge at its
                // right end, so the two y bounds swap roles.
                xMin = Math.Max(xMin, (graphics.Frame.Y.Max - function.B) / function.A);
                xMax = Math.Min(xMax, (graphics.Frame.Y.Min - function.B) / function.A);
            }

            double A = function.Y(xMin), B = function.Y(xMax);
            yield return new[]
            {
                new Point2d(xMin, A),
                new Point2d(xMax, B),
            };
        }
    }
}
