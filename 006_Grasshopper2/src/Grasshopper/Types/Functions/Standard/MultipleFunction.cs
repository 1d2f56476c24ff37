/*
 * Compares two functions pointwise by counting how many times G(x) fits into F(x), using the
 * stored method to round the count or to take the remainder. Y evaluates F and G at x and hands
 * both values and the method to Maths.Multiple. The method is persisted as its integer enum value,
 * and the derivative is always the constant zero.
 */
using GrasshopperIO;
using Grasshopper.UI.Graphing;
using Grasshopper.UI;

namespace Grasshopper.Types.Functions.Standard
{
    /// <summary>
    /// MultipleFunction represents how many times g(x) fits into f(x),
    /// using a chosen rounding method,
    /// that can be used in equations.
    /// </summary>
    [IoId("00000000-97cb-4a07-84ef-c3d288ccf400")]
    public sealed class MultipleFunction : FunctionFG<Function, Function>
    {
        private static readonly Nomen _nomen = new Nomen("Multiple", "Determine how many times one function fits into another.", "Operators", "Arithmetic", 3, Rank.Obscure);
        /// <summary>
        /// The default divides y = x by 0.5 and rounds down, which produces a staircase.
        /// </summary>
        public MultipleFunction() : this(new LinearFunction(1.0, 0.0), new ScalarFunction(0.5), Maths.MultipleMethod.RoundFloor)
        { }

        public MultipleFunction(Function f, Function g, Maths.MultipleMethod method) : base(_nomen, f, g)
        {
            Method = method;
        }

        public MultipleFunction(IReader reader) : base(reader)
        {
            // The integer is cast straight back to the enum, so stored numbers depend on the
            // enum's member values staying the same.
            Method = (Maths.MultipleMethod)reader.Integer32("Method");
        }

        public override void Store(IWriter writer)
        {
            writer.Integer32("Method", (int)Method);

            base.Store(writer);
        }

        public override FunctionUi Ui => new MultipleFunctionUi(this);

        /// <summary>
        /// The method appears by its enum name, for example Multiple(x, 0.5, RoundFloor).
        /// </summary>
        public override string Notation => $"Multiple({F.Notation}, {G.Notation}, {Method})";

        public Maths.MultipleMethod Method
        {
            get;
        }

        public override double Y(double x)
        {
           var u = F.Y(x);
           var v = G.Y(x);

            return Maths.Multiple(u, v, Method);
        }

        protected override Function EmitDerivative()
        {
            // For every Method, the derivative is the constant-zero function, made by converting
            // 0.0 to a Function.
            return (Function)0.0;
        }
    }
}
