/*
 * Models y = A·sin(D·x − B)/(D·x − B) + C, a sine wave whose amplitude decays away from its peak
 * at D·x = B, along with its analytic derivative and an editing UI. The UI places two grips from
 * the current parameters. CreateFromArguments sends the grip locations through FromPoints to
 * rebuild a function, so FromPoints must invert the grip placement. Asymptotes reports the
 * horizontal line y = C that the wave decays toward.
 */
using Grasshopper.Types.Numeric;
using Grasshopper.UI;
using Grasshopper.UI.Graphing;
using Grasshopper.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;
using System;
using System.Diagnostics.CodeAnalysis;
namespace Grasshopper.Types.Functions.Standard
{
    [IoId("00000000-ABB5-444C-931E-2546942AB678")]
    public class SincFunction : FunctionABCD
    {
        internal static readonly Nomen _nomen = new Nomen(
            "Sinc",
            "A periodic sinus-cardinalis wave with a decaying amplitude.",
            "Functions",
            "Periodic",
            1,
            Rank.Obscure);

        public SincFunction() : this(1, 1, 0, 0) { }

        public SincFunction(
            double amplitude,
            double frequency,
            double shift,
            double constant)
            : base(_nomen, amplitude, shift, constant, frequency)
        {
        }

        public SincFunction(IReader reader)
            : base(reader)
        {
        }

        /// <summary>
        /// Takes a as the peak and b as the first zero crossing. With a = (1, 3) and b = (3, 1),
        /// the amplitude is 2, the constant 1, the frequency π/2 and the stored shift π/2, so Y(1)
        /// = 3 and Y(3) = 1.
        /// </summary>
        public static SincFunction FromPoints(Point2d a, Point2d b)
        {
            var width = a.X - b.X;
            var amplitude = a.Y - b.Y;
            var shift = a.X;
            var constant = b.Y;
            var frequency = 1.0;
            // When the two points share an X, the frequency stays 1 and the amplitude is zeroed,
            // which collapses the curve to the flat line y = b.Y.
            if (Math.Abs(width) < 1.0e-64)
            {
                amplitude = 0.0;
            }
            else
            {
                frequency = Math.PI / (b.X - a.X);
            }

            return new SincFunction(amplitude, frequency, shift * frequency, constant);
        }

        public override string Notation
        {
            get
            {
                var prefix = Num(A, false, false) + @"·";
                if (Math.Abs(A - 1.0) < 1.0e-16)
                {
                    prefix = string.Empty;
                }

                var arg = "x" + Num(B, true, true);
                if (Math.Abs(D - 1.0) > 1.0e-16)
                {
                    var b = Num(D, false, false);
                    if (arg.Length > 1)
                    {
                        arg = b + "·(" + arg + ")";
                    }
                    else
                    {
                        arg = b + "·" + arg;
                    }
                }

                var suffix = Num(C, true, true);
                return prefix + "sin(" + arg + ")/x" + suffix;
            }
        }

        public override FunctionUi Ui => new SincFunctionUi(this);

        public override Line[] Asymptotes()
        {
            // The two points one unit either side of x = B only fix a horizontal line at height C.
            var p = new Point3d(B - 1, C, 0);
            var q = new Point3d(B + 1, C, 0);
            return new[] { new Line(p, q) };
        }

        public override double Y(double x)
        {
            // A zero amplitude or a NaN frequency leaves only the constant.
            if (A.Equals(0) || double.IsNaN(D))
                return C;

            x = D * x - B;
            // At the peak the quotient sin(u)/u is 0/0, so its limit of 1 is used instead, giving
            // A + C.
            return Math.Abs(x) < 1.0e-64
                ? A + C
                : A * (Math.Sin(x) / x) + C;
        }
    }

    [IoId("00000000-605B-4DD6-A8C3-10ACC8844F55")]
    internal sealed class SincDerivative : FunctionF<SincFunction>
    {
        public SincDerivative(SincFunction function)
            : base(new Nomen("Sincʹ", "Derivative of the sinc function."), function
            )
        {
        }

        public SincDerivative(IReader reader) : base(reader) { }

        /// <summary>
        /// Differentiates A·sin(u)/u with u = D·x − B by the quotient and chain rules, giving
        /// A·D·(u·cos u − sin u)/u².
        /// </summary>
        public override double Y(double x)
        {
            var u = F.D * x - F.B;
            var p = u * u;
            // Near u = 0 that quotient is 0/0; 0 is returned because the curve is flat at its
            // peak.
            if (Math.Abs(p) < 1.0e-64)
            {
                return 0.0;
            }

            var p1 = u * Math.Cos(u) - Math.Sin(u);
            return F.A * F.D * p1 / p;
        }
    }

    [IoId("00000000-eab4-4bb1-888d-a26f1ca98a3d")]
    internal class SincFunctionUi : FunctionUi<SincFunction>
    {
        public SincFunctionUi(SincFunction function)
            : base(function, AbstractIcon.FromName("SincFunction"))
        {
            Nomen vectorNomen1 = new Nomen("Base", "Base vertex controlling the position of the Sinc tip.");
            Nomen vectorNomen2 = new Nomen("Unit", "Unit vertex controlling the amplitude and frequency of the wave.");

            // The grips are placed at the tip and the first zero crossing, which is how FromPoints
            // derives the shift as a.X·frequency and the frequency from the grip spacing.
            // With D at zero both grips sit at x = 0.
            var d = function.D.Equals(0.0) ? double.PositiveInfinity : function.D;
            Point2d point1 = new Point2d(function.B / d, function.C + function.A);
            Point2d point2 = new Point2d((function.B + Math.PI) / d, function.C);

            Arguments.AddVector(0, vectorNomen1, point1);
            Arguments.AddVector(1, 0, vectorNomen2, point2, GripShape.SolidDisc, GripFlourish.BoxFromParent);
        }

        public SincFunctionUi(IReader reader) : base(reader) { }

        protected override SincFunction CreateFromArguments()
        {
            VectorArgument nodeA = Arguments.FindVector(0);
            VectorArgument nodeB = Arguments.FindVector(1);

            return SincFunction.FromPoints(nodeA.Location, nodeB.Location);
        }
    }
}
