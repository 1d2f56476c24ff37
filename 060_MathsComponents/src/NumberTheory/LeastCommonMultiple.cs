/*
 * Computes the least common multiple of two number-like inputs as a BigInteger. Each untyped input
 * is classified by NumberLikeData.CastOrConvert. Integer and decimal kinds are widened into
 * BigInteger and join the IntegerX branch by goto case; a None kind ends the solution with no
 * output, and any other kind throws. Inside the innermost branch, zero and one are handled before
 * the general product-over-gcd formula.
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
    [IoId("00000000-7264-4635-8dee-47d9e7e8e9c5")]
    [Author("ObleDor")]
    public sealed class LeastCommonMultiple : Component
    {
        public LeastCommonMultiple() : base(new Nomen("Least Common Multiple", "Compute the least common multiple of two numbers.", "Maths", "Special", 2, Rank.Normal, "bbb"))
        { }
        public LeastCommonMultiple(GrasshopperIO.IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            var first = inputs.AddNumeric(
              "First Value", "A", "First number.")
              .Set(5);
            var second = inputs.AddNumeric(
              "Second Value", "B", "Second number.")
              .Set(6);

            first.ExoticFilter = Grasshopper2.Parameters.Standard.NumericFilter.BigInteger;
            second.ExoticFilter = Grasshopper2.Parameters.Standard.NumericFilter.BigInteger;
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            var out1 = outputs.AddNumeric(
              "Multiple", "M", "Least common multiple.");

            out1.ExoticFilter = Grasshopper2.Parameters.Standard.NumericFilter.BigInteger;
        }

        protected override void Process(IDataAccess access)
        {
            if (!access.GetItem(0, out object a)) return;
            if (!access.GetItem(1, out object b)) return;

            int aInt = 0, bInt = 0;
            double aDouble = 0, bDouble = 0;
            BigInteger aBig = BigInteger.Zero, bBig = BigInteger.Zero;
            // The angle and complex variables are throwaway targets for CastOrConvert's unused out
            // parameters; the second call overwrites the values from the first.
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
                    // The cast truncates toward zero, so 6.8 becomes 6 before the multiple is
                    // computed.
                    aBig = (BigInteger)aDouble;
                    goto case Grasshopper2.Parameters.Standard.NumberLikeType.IntegerX;
                case Grasshopper2.Parameters.Standard.NumberLikeType.None:
                    return;
                default:
                    throw new ArgumentOutOfRangeException();
                // Here aBig is either the big-integer out value from CastOrConvert or the widened
                // value assigned just above. The nested switch then normalises bBig the same way.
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

                            // A zero operand makes the multiple 0. Returning early also keeps zero
                            // out of the gcd division, since the gcd of two zeros is zero.
                            if (aBig == BigInteger.Zero || bBig == BigInteger.Zero)
                            {
                                access.SetItem(0, 0);
                                return;
                            }

                            // When either operand is one, the other is returned as is, which
                            // matches what the formula would give but skips the multiplication and
                            // division.
                            if (aBig == BigInteger.One)
                            {
                                access.SetItem(0, bBig);
                                return;
                            }

                            if (bBig == BigInteger.One)
                            {
                                access.SetItem(0, aBig);
                                return;
                            }

                            // The multiple is the product divided by the gcd: 4 and 6 give 24 / 2
                            // = 12, and the defaults 5 and 6 give 30 / 1 = 30. The gcd is
                            // non-negative, so the sign follows the product: −4 and 6 give −12.
                            // BigInteger arithmetic keeps the intermediate product from
                            // overflowing.
                            BigInteger lcd = (aBig * bBig) / BigInteger.GreatestCommonDivisor(aBig, bBig);

                            access.SetItem(0, lcd);

                            return;
                    }
            }
        }
    }
}
