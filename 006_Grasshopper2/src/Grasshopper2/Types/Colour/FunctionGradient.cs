/*
 * Builds a gradient from three channel functions and an optional alpha function, and stores and
 * restores them. Both constructors derive IntrinsicDomain the same way: each colour function's
 * DomainEstimate gives a lower and an upper estimate, and Function.AutoMinDomain and AutoMaxDomain
 * combine them; the alpha function takes no part. Store writes the mapping through the base class,
 * then the space and the four functions under the names F1 to F4, which the reader constructor
 * reads back in the same form.
 */
using System;
using GrasshopperIO;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;

namespace Grasshopper2.Types.Colour
{
    [IoId("00000000-f650-4f43-9fe3-22cf962b4d68")]
    public sealed partial class FunctionGradient : Gradient
    {
        /// <summary>
        /// Creates a new gradient which maps domain values through a set of functions.
        /// </summary>
        /// <param name="space">Channel space to interpret the output values as.</param>
        /// <param name="mapping">Gradient to target mapping.</param>
        /// <param name="f1">First channel function.</param>
        /// <param name="f2">Second channel function.</param>
        /// <param name="f3">Third channel function.</param>
        /// <param name="fa">Alpha channel function. If null, a constant function is used.</param>
        public FunctionGradient(Space3 space, GradientMapping mapping, Function f1, Function f2, Function f3, Function fa = null)
          : base(mapping)
        {
            Space = space;
            F1 = f1 ?? throw new ArgumentNullException(nameof(f1));
            F2 = f2 ?? throw new ArgumentNullException(nameof(f2));
            F3 = f3 ?? throw new ArgumentNullException(nameof(f3));
            // Without an alpha function, the alpha channel is a constant 1.0 at every parameter.
            FA = fa ?? new ConstantFunction(1.0);

            // Only the first two outputs of each estimate are used: the first as a lower bound and
            // the second as an upper bound.
            f1.DomainEstimate(out double x1, out double y1, out double y2, out double y3);
            f2.DomainEstimate(out double x2, out double y12, out double y23, out double y13);
            f3.DomainEstimate(out double x3, out double y14, out double y24, out double y34);

            double a = Function.AutoMinDomain(x1, x2, x3);
            double b = Function.AutoMaxDomain(y1, y12, y14);

            IntrinsicDomain = (a, b);
        }

        #region IStorable

        public override void Store(IWriter writer)
        {
            base.Store(writer);
            writer.Integer32("Space", (int)Space);
            writer.Storable(new Name("F", 1), F1);
            writer.Storable(new Name("F", 2), F2);
            writer.Storable(new Name("F", 3), F3);
            writer.Storable(new Name("F", 4), FA);
        }

        public FunctionGradient(IReader reader) : base(reader)
        {
            Space = (Space3)reader.Integer32("Space");
            // A function absent from the record reads back as a constant 0.0 channel, and an
            // absent alpha reads back as a constant 1.0, so a partial record still evaluates.
            F1 = reader.Storable<Function>(new Name("F", 1)) ?? (Function)0.0;
            F2 = reader.Storable<Function>(new Name("F", 2)) ?? (Function)0.0;
            F3 = reader.Storable<Function>(new Name("F", 3)) ?? (Function)0.0;
            FA = reader.Storable<Function>(new Name("F", 4)) ?? (Function)1.0;

            F1.DomainEstimate(out double x1, out double y1, out double y2, out double y3);
            F2.DomainEstimate(out double x2, out double y12, out double y23, out double y13);
            F3.DomainEstimate(out double x3, out double y14, out double y24, out double y34);
            IntrinsicDomain = (Function.AutoMinDomain(x1, x2, x3), Function.AutoMaxDomain(y1, y12, y14));
        }

        #endregion IStorable
    }
}
