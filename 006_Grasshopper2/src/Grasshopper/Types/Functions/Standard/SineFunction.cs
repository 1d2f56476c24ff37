/*
 * Models y = A·sin(D·x − B) + E·x + C, a sine wave riding on an inclined axis, with closed-form
 * derivative and integral and a three-grip editing UI. The UI derives grip positions from the
 * parameters, and CreateFromArguments passes them back through FromPoints, so the two must stay
 * inverse to each other. A change handler keeps the amplitude grip above the base grip, and
 * DrawGripFlourishes draws the two lines bounding the wave.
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
    [IoId("00000000-AD5E-4185-9747-C54F90B77343")]
    public class SineFunction : FunctionABCDE
    {
        internal static readonly Nomen _nomen = new Nomen(
            "Sine",
            "A periodic sinusoidal wave with an inclined axis.",
            "Functions",
            "Periodic");

        public SineFunction() : this(1, 1, 0, 0, 0) { }

        public SineFunction(
            double amplitude,
            double frequency,
            double shift,
            double slope,
            double constant)
            : base(_nomen, amplitude, shift, constant, frequency, slope)
        {
        }

        public SineFunction(IReader reader)
            : base(reader)
        {
        }

        /// <summary>
        /// Point a is an ascending zero crossing on the axis, b is the matching point one
        /// wavelength on, and c sets the amplitude by its height above a; c.X is not used. For a =
        /// (1, 2), b = (3, 4) and c = (1, 5): slope 1, constant 1, frequency π, shift π and
        /// amplitude 3, so Y(1) = 2 and Y(3) = 4.
        /// </summary>
        public static SineFunction FromPoints(Point2d a, Point2d b, Point2d c)
        {
            var amplitude = c.Y - a.Y;
            var slope = (b.Y - a.Y) / (b.X - a.X);
            var constant = a.Y - a.X * slope;
            var frequency = 0.0;
            // Coincident X values leave the frequency at 0 and zero the amplitude.
            if (Math.Abs(a.X - b.X) < 1.0e-64)
            {
                amplitude = 0.0;
            }
            else
            {
                frequency = (2 * Math.PI) / (b.X - a.X);
            }

            // The shift is stored multiplied by the frequency because Y subtracts B after scaling
            // x by D, which puts the zero crossing at x = a.X.
            var shift = a.X * frequency;
            return new SineFunction(amplitude, frequency, shift, slope, constant);
        }

        public double Wavelength => 2 * Math.PI / D;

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
                    arg = NumberFormat.Intent.Format(D) + @"·" + arg;
                }

                var suffix = string.Empty;
                if (!E.Equals(0))
                {
                    suffix = Num(E, false, true) + "x";
                }

                if (!C.Equals(0))
                {
                    suffix += Num(C, false, true);
                }

                return prefix + "sin(" + arg + ")" + suffix;
            }
        }

        public override FunctionUi Ui => new SineFunctionUi(this);

        public override double Y(double x)
        {
            return A * Math.Sin(D * x - B) + E * x + C;
        }

        protected override Function EmitDerivative()
        {
            // With no amplitude, only the slope E remains as the derivative.
            if (A.Equals(0))
                return new ConstantFunction(E);
            // A·D·cos(D·x − B) + E is rewritten as a sine shifted by a quarter period, A·D·sin(D·x
            // − (B − π/2)) + E, with no slope term.
            return new SineFunction(A * D, D, B - Math.PI / 2, 0, E);
        }

        protected override Function EmitIntegral()
        {
            // The sine term integrates to a cosine of amplitude −A/D. The linear part E·x + C
            // integrates to a polynomial carrying C and E/2.
            CosineFunction c = new CosineFunction(-A / D, D, B, 0);
            PolynomialFunction q = new PolynomialFunction(new[] { 0.0, C, 0.5 * E });
            return c + q;
        }
    }

    [IoId("00000000-ab3f-4b0d-bca8-e32866cd5a9d")]
    internal class SineFunctionUi : FunctionUi<SineFunction>
    {
        public SineFunctionUi(SineFunction function)
            : base(function, AbstractIcon.FromName("SineFunction"))
        {
            var vectorNomen1 = new Nomen("Base", "Base vertex controlling the origin of the sine wave.");
            var vectorNomen2 = new Nomen("Incline", "Unit vertex controlling the incline and frequency of the sine wave.");
            var vectorNomen3 = new Nomen("Amplitude", "Vertex controlling the amplitude of the sine wave.");
            // With D at zero the base and incline grips share x = 0.
            var d = function.D.Equals(0.0) ? double.PositiveInfinity : function.D;
            // The base grip sits where D·x − B = 0, on the axis at height C + E·x. The incline
            // grip is one wavelength further along that axis, and the amplitude grip is A above
            // the base.
            var vector1 = new Point2d(function.B / d, function.C + function.E * function.B / d);
            Point2d vector2 = new Point2d(vector1.X + 2 * Math.PI / d, vector1.Y + 2 * Math.PI / d * function
                .E);
            Point2d vector3 = new Point2d(vector1.X, vector1.Y + function.A);
            Arguments.AddVector(0, vectorNomen1, vector1);
            Arguments.AddVector(1, 0, vectorNomen2, vector2, GripShape.OpenArrow, GripFlourish.LineFromParent);
            Arguments.AddVector(2, 0, vectorNomen3, vector3, GripShape.SolidDisc, GripFlourish.LineFromParent);
            Arguments.ArgumentsChanged += ArgumentsChangedHandler;
        }

        public SineFunctionUi(IReader reader) : base(reader)
        {
        }

        protected override SineFunction CreateFromArguments()
        {
            var argNode = Arguments.FindVector(0);
            var argIncline = Arguments.FindVector(1);
            var argAmplitude = Arguments.FindVector(2);
            return SineFunction.FromPoints(argNode.Location, argIncline.Location, argAmplitude.Location);
        }

        void ArgumentsChangedHandler(object sender, ArgumentEventArgs e)
        {
            var argNode = Arguments.FindVector(0);
            VectorArgument argAmplitude = Arguments.FindVector(2);
            // Events are suspended while the amplitude grip moves, so the assignment does not
            // re-enter this handler. Only the grip's X follows the base grip; its height is kept.
            Arguments.SuspendEvents = true;
            argAmplitude.TryAssignValue(new Point2d(argNode.Location.X, argAmplitude.Location.Y));
            Arguments.SuspendEvents = false;
        }

        public override void DrawGripFlourishes(FunctionGraphics graphics)
        {
            base.DrawGripFlourishes(graphics);
            var function = Func;
            // Draws a line parallel to the axis through the amplitude grip, reaching one
            // wavelength either way. It then draws the same line moved down by 2A, which passes
            // through the opposite extreme of the wave.
            var start = Arguments.FindVector(2).Location;
            var end = start;
            start.X -= function.Wavelength;
            end.X += function.Wavelength;
            start.Y -= function.Wavelength * function.E;
            end.Y += function.Wavelength * function.E;
            graphics.DrawInfiniteLine(start, end, Colour);
            start.Y -= 2 * function.A;
            end.Y -= 2 * function.A;
            graphics.DrawInfiniteLine(start, end, Colour);
        }
    }
}
