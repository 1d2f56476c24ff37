/*
 * Evaluates the function gradient: the mapped parameter is fed to the three channel functions and
 * the alpha function, and their results build a colour in the stored space. A NaN from any of them
 * yields null, which the base class turns into transparent or a false result.
 */
using GrasshopperIO;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;

namespace Grasshopper2.Types.Colour
{
    partial class FunctionGradient
    {
        public Space3 Space { get; }
        public Function F1 { get; }
        public Function F2 { get; }
        public Function F3 { get; }
        public Function FA { get; }

        public override string ToString()
        {
            return "Function Gradient";
        }

        public override (double lower, double upper) IntrinsicDomain { get; }

        protected override Colour ColourAtInternal(double gradientParameter)
        {
            double c1 = F1.Y(gradientParameter);
            double c2 = F2.Y(gradientParameter);
            double c3 = F3.Y(gradientParameter);
            double alpha = FA.Y(gradientParameter);

            if (double.IsNaN(c1) || double.IsNaN(c2) || double.IsNaN(c3) || double.IsNaN(alpha))
            {
                return null;
            }

            return new Colour((Space)Space, c1, c2, c3, 0.0, (float)alpha);
        }

        public override Gradient Remap(GradientMapping newMapping)
        {
            // Keeps the same functions and space; only the mapping changes.
            return new FunctionGradient(Space, newMapping, F1, F2, F3, FA);
        }
    }
}
