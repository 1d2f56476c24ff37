/*
 * Computes the greatest common divisor of two number-like inputs as a BigInteger. Each input
 * arrives as an untyped object and is classified by NumberLikeData.CastOrConvert, which also fills
 * the out variable for the matching representation. Integer and decimal kinds are widened to
 * BigInteger and join the IntegerX branch through goto case. BigInteger.GreatestCommonDivisor is
 * called only when both inputs reach that branch; a None kind ends the solution silently and any
 * other kind throws.
 */
using System;
using GrasshopperIO;
using Eto.Forms;
using Grasshopper2.Components;
using Grasshopper2.Doc.Attributes;
using Eto.Drawing;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Rhino;
using Rhino.Geometry;
using Rhino.UI;
using Rectangle = Rhino.Geometry.Rectangle3d;
using Line = Rhino.Geometry.Line;
using GeometryBase = Rhino.Geometry.GeometryBase;
using System.Drawing;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Numerics;
using Grasshopper2.UI.Canvas;

namespace MathsComponents.NumberTheory
{
    [IoId("00000000-2A17-4FF5-8157-8F2ABFB382A9")]
    [Author("ObleDor")]
    public sealed class GreatestCommonDivisor : Component
    {
        public GreatestCommonDivisor() : base(new Nomen("Greatest Common Divisor", "Compute the greatest common divisor of two numbers.", "Maths", "Special", 2, Rank.Normal, "bba"))
        { }
        public GreatestCommonDivisor(GrasshopperIO.IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            var first = inputs.AddNumeric(
              "First Value", "A", "First argument.")
              .Set(5);
            var second = inputs.AddNumeric(
              "Second Value", "B", "Second argument.")
              .Set(6);

            // Both inputs are filtered to BigInteger data, matching the filter set on the output.
            first.ExoticFilter = Grasshopper2.Parameters.Standard.NumericFilter.BigInteger;
            second.ExoticFilter = Grasshopper2.Parameters.Standard.NumericFilter.BigInteger;
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            var out1 = outputs.AddNumeric(
              "Divisor", "D", "Greatest common divisor.");

            out1.ExoticFilter = Grasshopper2.Parameters.Standard.NumericFilter.BigInteger;
        }

        protected override void Process(IDataAccess access)
        {
            if (!access.GetItem(0, out object a)) return;
            if (!access.GetItem(1, out object b)) return;

            int aInt = 0, bInt = 0;
            double aDouble = 0, bDouble = 0;
            BigInteger aBig = BigInteger.Zero, bBig = BigInteger.Zero;
            // The angle and complex variables are scratch targets for CastOrConvert's extra out
            // parameters. Both calls overwrite them and neither value is read.
            Grasshopper2.Types.Numeric.Angle angle = default;
            Complex complex = default;

            var aLike = Grasshopper2.Parameters.Standard.NumberLikeData.CastOrConvert(
              a, out aInt, out aDouble, out angle, out complex, out aBig);

            var bLike = Grasshopper2.Parameters.Standard.NumberLikeData.CastOrConvert(
              b, out bInt, out bDouble, out angle, out complex, out bBig);

            switch (aLike)
            {
                case Grasshopper2.Parameters.Standard.NumberLikeType.Integer:
                    aBig = aInt;
                    goto case Grasshopper2.Parameters.Standard.NumberLikeType.IntegerX;
                case Grasshopper2.Parameters.Standard.NumberLikeType.Decimal:
                    // The explicit cast truncates toward zero, so a decimal 7.9 is treated as 7
                    // and −7.9 as −7.
                    aBig = (BigInteger)aDouble;
                    goto case Grasshopper2.Parameters.Standard.NumberLikeType.IntegerX;
                case Grasshopper2.Parameters.Standard.NumberLikeType.None:
                    return;
                default:
                    throw new ArgumentOutOfRangeException();
                // Here aBig holds either the big-integer out value from CastOrConvert or the
                // widened value assigned by the Integer or Decimal case above. The inner switch
                // repeats the same widening for the second input.
                case Grasshopper2.Parameters.Standard.NumberLikeType.IntegerX:
                    switch (bLike)
                    {
                        case Grasshopper2.Parameters.Standard.NumberLikeType.Integer:
                            bBig = bInt;
                            goto case Grasshopper2.Parameters.Standard.NumberLikeType.IntegerX;
                        case Grasshopper2.Parameters.Standard.NumberLikeType.Decimal:
                            bBig = (BigInteger)bDouble;
                            goto case Grasshopper2.Parameters.Standard.NumberLikeType.IntegerX;
                        case Grasshopper2.Parameters.Standard.NumberLikeType.None:
                            return;
                        default:
                            throw new ArgumentOutOfRangeException();
                        case Grasshopper2.Parameters.Standard.NumberLikeType.IntegerX:

                            // The result is non-negative whatever the signs: −12 and 18 give 6,
                            // the defaults 5 and 6 give 1, and two zeros give 0.
                            BigInteger gcd = BigInteger.GreatestCommonDivisor(aBig, bBig);

                            access.SetItem(0, gcd);

                            return;
                    }
            }
        }
    }
}
