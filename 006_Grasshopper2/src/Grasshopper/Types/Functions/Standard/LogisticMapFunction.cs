/*
 * Wraps another function and passes its output through a logistic curve whose two shape parameters
 * both come from one stored Maximum value. Y evaluates the inner function first and then the
 * logistic with Maximum and 1/Maximum. Maximum is the only state of its own and is written before
 * the base class data.
 */
using System;
using GrasshopperIO;
using Grasshopper.UI.Graphing;
using Grasshopper.UI;

namespace Grasshopper.Types.Functions.Standard
{
    /// <summary>
    /// LogisticMapFunction represents the mathematical function f(x) = logistic(F(x); M, 1/M, 0.0)
    /// that can be stored in Grasshopper.
    /// </summary>
    [IoId("00000000-1F3A-4B3D-9CCA-860237407F34")]
    public sealed class LogisticMapFunction : FunctionF<Function>
    {
        private static readonly Nomen _nomen = new Nomen("Logistic Map", "Limit the output of a function using a logistic map.", "Operators", "Maps", 2, Rank.Obscure);
        /// <summary>
        /// Defaults to a Maximum of 1 applied to a linear function.
        /// </summary>
        public LogisticMapFunction() : this(1.0, new LinearFunction())
        { }

        public LogisticMapFunction(double maximum, Function f) : base(_nomen, f)
        {
            Maximum = maximum;
        }

        public LogisticMapFunction(IReader reader) : base(reader)
        {
            // If the key is missing, Maximum keeps its default of 0.0, and then Y returns 0 for
            // every x.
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
            // A zero Maximum would make 1/Maximum infinite, so the result is 0 instead.
            if (Maximum.Equals(0.0)) return 0.0;

            x = F.Y(x);
            // With Maximum = 2, for example, this calls Logistic(F(x), 2, 0.5, 0.0).
            return Maths.Logistic(x, Maximum, 1.0 / Maximum, 0.0);
        }
    }
}
