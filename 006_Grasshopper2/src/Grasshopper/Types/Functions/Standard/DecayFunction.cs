/*
 * Models exponential decay: the value stays at Y0 up to X0 and then halves every HalfLife units.
 * The nested DecayDerivative holds the same three values, and the function emits it as its exact
 * derivative. DecayFunctionUi shows the start point as one grip and the half-life as a scalar, and
 * builds a new DecayFunction from those two arguments.
 */
using System;
using Grasshopper.Extensions;
using Grasshopper.UI;
using Grasshopper.UI.Graphing;
using Grasshopper.UI.Icon;
using GrasshopperIO;

namespace Grasshopper.Types.Functions.Standard
{
    [IoId("00000000-886d-4f8c-a763-bde59b97ea82")]
    public class DecayFunction : FunctionWithCaching
    {
        /// <summary>
        /// Default curve starts at (0, 1) and halves every unit.
        /// </summary>
        public DecayFunction() : this(0, 1, 1) { }
        public DecayFunction(double x0, double y0, double halfLife) : base(_name)
        {
            X0 = x0;
            Y0 = y0;
            HalfLife = halfLife;
        }
        public override void Store(IWriter writer)
        {
            writer.Number64("X0", X0);
            writer.Number64("Y0", Y0);
            writer.Number64("HalfLife", HalfLife);
        }

        public DecayFunction(IReader reader) : base(_name)
        {
            X0 = reader.Number64("X0");
            Y0 = reader.Number64("Y0");
            HalfLife = reader.Number64("HalfLife");
        }

        internal static readonly Nomen _name = new Nomen(
            "Decay",
            "Function modelling exponential decay due to halflifes.",
            @"Functions",
            "Statistics",
            2);
        public override FunctionUi Ui
        {
            get { return new DecayFunctionUi(this); }
        }
        public double X0 { get; }
        public double Y0 { get; }
        public double HalfLife { get; }
        /// <summary>
        /// Example: X0=0, Y0=8, HalfLife=2 gives Y(4) = 8·2^-2 = 2, while any x at or left of X0
        /// returns 8.
        /// </summary>
        public override double Y(double x)
        {
            if (x <= X0)
                return Y0;

            double power = (x - X0) / HalfLife;
            return Y0 * Math.Pow(2, -power);
        }
        protected override Function EmitDerivative()
        {
            return new DecayDerivative(X0, Y0, HalfLife);
        }

        [IoId("00000000-886d-4f8c-a763-bde59b97ea82")]
        public sealed class DecayDerivative : FunctionWithCaching
        {
            /// <summary>
            /// Value of 1/ln 2.
            /// </summary>
            const double Log2Reciprocal = 1.4426950408889634;

            public DecayDerivative(double x0, double y0, double halfLife) : base(new Nomen("Decay Derivative", "The derivative of a halflife decay function.", null, null, 0, Rank.Hidden, null))
            {
                X0 = x0;
                Y0 = y0;
                HalfLife = halfLife;
            }
            public override void Store(IWriter writer)
            {
                writer.Number64("X0", X0);
                writer.Number64("Y0", Y0);
                writer.Number64("HalfLife", HalfLife);
            }

            public DecayDerivative(IReader reader) : base(_name)
            {
                X0 = reader.Number64("X0");
                Y0 = reader.Number64("Y0");
                HalfLife = reader.Number64("HalfLife");
            }
            public double X0 { get; }
            public double Y0 { get; }
            public double HalfLife { get; }
            /// <summary>
            /// Zero up to X0, where the function is flat. Example: X0=0, Y0=8, HalfLife=2 at x=2
            /// gives 8·(-0.3466)·0.5 ≈ -1.386.
            /// </summary>
            public override double Y(double x)
            {
                if (x <= X0)
                    return 0;

                double power = (x - X0) / HalfLife;
                // Multiplies the decay term by -ln2 / HalfLife.
                return Y0 * (-1.0 / (Log2Reciprocal * HalfLife)) * Math.Pow(2, -power);
            }
        }
    }

    [IoId("00000000-9323-49f0-b4b5-6c7ab918ba6d")]
    class DecayFunctionUi : FunctionUi<DecayFunction>
    {
        public DecayFunctionUi(DecayFunction function) : base(function, AbstractIcon.FromName("DecayFunction"))
        {
            // The vector at index 0 carries both X0 and Y0 as one point.
            Arguments.AddVector(0, new Nomen("T", "Start of decay process."), new Rhino.Geometry.Point2d(function.X0, function.Y0));
            Arguments.AddScalar(1, 0, new Nomen("Halflife", "Halflife duration."), new UiNumber(2, (decimal)function.HalfLife, 0.01m, 100m));
        }
        public DecayFunctionUi(IReader reader) : base(reader)
        {
        }

        /// <summary>
        /// Reads the start grip at index 0 and the half-life scalar at index 1, the same indices
        /// the constructor assigns.
        /// </summary>
        protected override DecayFunction CreateFromArguments()
        {
            var x0 = Arguments.FindVector(0);
            var hl = Arguments.FindScalar(1);
            return new DecayFunction((double)x0.Location.X, (double)x0.Location.Y, (double)hl.Number.Value);
        }
    }
}
