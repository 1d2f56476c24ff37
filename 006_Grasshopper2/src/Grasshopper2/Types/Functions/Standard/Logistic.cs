/*
 * Passes the output of a base function F through a logistic map scaled by Maximum, and provides
 * the editor that sets F and Maximum. Y evaluates F first, then feeds that value to Maths.Logistic
 * along with Maximum and its reciprocal. A zero Maximum short-circuits to 0. In the editor,
 * Maximum is a scalar that cannot be referenced to another function.
 */
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using System;

namespace Grasshopper2.Types.Functions.Standard
{
    [IoId("00000000-1F3A-4B3D-9CCA-860237407F34")]
    public sealed class LogisticMapFunction : FunctionF<Function>
    {
        static readonly Nomen _nomen = new Nomen(
            name: "Logistic Map",
            info: "Limit the output of a function using a logistic map.",
            chapter: "Operators",
            section: "Maps",
            slot: 2,
            rank: Rank.Obscure);


        public LogisticMapFunction()
            : this(1, new LinearFunction()) { }
        public LogisticMapFunction(double maximum, Function f)
            : base(_nomen, f)
        {
            Maximum = maximum;
        }


        public LogisticMapFunction(IReader reader)
            : base(reader)
        {
            // Without a stored Maximum the property keeps its default of 0, so Y returns 0
            // everywhere.
            if (reader.HasItem("Maximum")) Maximum = reader.Number64("Maximum");
        }
        public override void Store(IWriter writer)
        {
            writer.Number64("Maximum", Maximum);
            base.Store(writer);
        }


        public override FunctionUi Ui => new LogisticMapFunctionUi(this);


        public double Maximum { get; }


        public override double Y(double x)
        {
            // A zero Maximum would make the reciprocal 1 / Maximum infinite, so 0 is returned
            // instead.
            if (Maximum.Equals(0))
                return 0;

            x = F.Y(x);
            return Maths.Logistic(x, Maximum, 1.0 / Maximum, 0);
        }

        /// <summary>
        /// No poles are reported for any range, whatever poles F has.
        /// </summary>
        public override Pole[] Poles(double x0, double x1) => null;
    }

    [IoId("00000000-cda1-430e-bdfe-4c92b8eac888")]
    internal sealed class LogisticMapFunctionUi : FunctionUi<LogisticMapFunction>
    {
        public LogisticMapFunctionUi(LogisticMapFunction function)
            : base(function, AbstractIcon.FromName(nameof(LogisticMapFunction)))
        {
            Arguments.AddReferent(0, int.MinValue, new Nomen("F", "Logistic input"), UiNumber.Standard(), function.F);
            var maximumN = new Nomen("Maximum", "The maximum and slope of the logistic map.");
            // The last argument is 10 or the current Maximum, whichever is larger.
            var maximumV = new UiNumber(3, (decimal)function.Maximum, 0, Math.Max(10, (decimal)function.Maximum));
            Arguments.AddScalar(1, 0, maximumN, maximumV).CanBeReferenced = false;
        }
        public LogisticMapFunctionUi(IReader reader)
            : base(reader) { }


        /// <summary>
        /// Arguments are held as F first and Maximum second, while the constructor takes Maximum
        /// first.
        /// </summary>
        protected override LogisticMapFunction CreateFromArguments() =>
            new LogisticMapFunction(Arguments[1].ToScalar(), Arguments[0].ToFunction());
    }
}
