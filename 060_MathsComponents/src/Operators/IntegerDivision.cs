/*
 * Divides two numbers with whole-number arithmetic and outputs the quotient and the remainder.
 * Process converts each input to a BigInteger through ToBig, then divides with BigInteger.DivRem
 * and simplifies both results before output. ToBig accepts ints, BigIntegers and doubles directly
 * and converts other number-like values first.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using System.Numerics;

namespace MathsComponents.Operators
{
    /// <summary>
    /// Performs division on two values using integer arithmetic.
    /// </summary>
    [IoId("00000000-2e0d-4ab3-9ec6-a13cbff9a78f")]
    [Author("ObleDor")]
    public sealed class IntegerDivision : Component
    {
        public IntegerDivision() : base(new Nomen("Integer Division", "Divide two integers using integer arithmetic.", "Maths", "Operator", 1, Rank.Normal, "op9"))
        { }

        public IntegerDivision(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            var a = inputs.AddNumeric("Numerator", "A", "Integer to divide.").Set(100);
            var b = inputs.AddNumeric("Denominator", "B", "Divisor integer.").Set(3);
            // Both inputs accept BigInteger values as well as ordinary numbers, and ToBig takes
            // them as they are.
            a.ExoticFilter = b.ExoticFilter = NumericFilter.BigInteger;
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddNumeric("Division", "Qt", "Integer division quotient.");
            outputs.AddNumeric("Remainder", "Rm", "Integer division remainder.");
        }

        protected override IIcon IconInternal => AbstractIcon.FromResource("IntegerDivision", typeof(Maths));

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out object? a);
            access.GetItem(1, out object? b);

            BigInteger ba = ToBig(access, a);
            BigInteger bb = ToBig(access, b);
            // DivRem truncates toward zero, and the remainder takes the numerator's sign: the
            // defaults 100 and 3 give 33 and 1, while -7 and 2 give -3 and -1.
            BigInteger quotient = BigInteger.DivRem(ba, bb, out BigInteger remainder);

            access.SetItem(0, quotient.Simplify());
            access.SetItem(1, remainder.Simplify());
        }

        private static BigInteger ToBig(IDataAccess access, object? value)
        {
            if (value is int i) { return i; }
            if (value is BigInteger bi) { return bi; }
            if (value is double d) 
            {
                // A double that holds a whole value within long range converts exactly through
                // long.
                if (d.IsInteger64()) { return (long)d; }

                // Other doubles raise a warning only when their fractional part exceeds 1e-16; for
                // example, 7.5 warns and then becomes 7.
                if (d.FractionalPart() > 1e-16)
                {
                    access.AddWarning("Decimal Numbers", "Integer division does not work on numbers with fractional parts.");
                }

                // The explicit cast truncates toward zero, so -7.5 becomes -7.
                return (BigInteger)d; 
            }

            int dv = default;
            double dd = default;
            Angle ag = default;
            Complex cp = default;
            BigInteger bg = default;
            // Anything else is converted into one number-like form; only the out value that
            // matches the returned type is used.
            NumberLikeType type = NumberLikeData.CastOrConvert(value, out dv, out dd, out ag, out cp, out bg);
            switch (type)
            {
                // Angles are divided by their degree value and complex numbers by their real part
                // only; both go back through the double path, so a fractional part still raises
                // the warning.
                case NumberLikeType.Angle: return ToBig(access, ag.Degrees);
                case NumberLikeType.Complex: return ToBig(access, cp.Real);
                case NumberLikeType.Decimal: return ToBig(access, dd);
                case NumberLikeType.Integer: return dv;
                case NumberLikeType.IntegerX: return bg;
                // A value that cannot be converted throws instead of adding a component error.
                default: throw new Exception("Value cannot be converted into an integer.");
            }
        }
    }
}
