/*
 * Provides support for integers of unbounded size: comparison, storage, text parsing and
 * formatting, plus pseudo-measurements. Read also accepts values stored as 32-bit or 64-bit
 * integers and widens them. Parse tries an integer literal first and then a numeric expression.
 * BoundingBox, Length, Area and Volume convert the value to double.
 */
using System;
using System.Globalization;
using System.Numerics;

using Rhino.Geometry;

using GrasshopperIO;
using GrasshopperIO.DataBase;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Types.Assistants
{
    [SlowPrimaryText, SlowSecondaryText]
    public sealed class BigIntegerTypeAssistant : TypeAssistant<BigInteger>
    {
        /// <summary>
        /// This is 10^160000. Within ± this bound, DescribePrimary uses grouped "N0" formatting;
        /// beyond it, the plain ToString output is used.
        /// </summary>
        private static readonly BigInteger BigIntFormatLimit = BigInteger.Pow(10, 160_000);

        public override IIcon Icon { get; } = StandardIcons.Parameters.Integer;

        public BigIntegerTypeAssistant() : base("integer (big)")
        {
        }

        public override bool Same(BigInteger a, BigInteger b)
        {
            return a.Equals(b);
        }

        public override int Sort(BigInteger a, BigInteger b)
        {
            return a.CompareTo(b);
        }

        public override Prose.Text Text(BigInteger instance)
        {
            return Prose.Text.Create(instance);
        }

        public override BigInteger Copy(BigInteger instance)
        {
            return instance;
        }

        public override bool Write(
            IWriter writer,
            Name location,
            BigInteger instance)
        {
            writer.IntegerXx(location, instance);
            return true;
        }

        public override bool Read(
            IReader reader,
            Name location,
            out BigInteger instance)
        {
            // The big-integer form is checked first, then 32-bit, then 64-bit, each widened to
            // BigInteger; any other stored type fails with a default value of zero.
            if (reader.HasItem(location, DataType.BigInteger))
            {
                instance = reader.IntegerXx(location);
                return true;
            }

            if (reader.HasItem(location, DataType.Integer32))
            {
                instance = reader.Integer32(location);
                return true;
            }

            if (reader.HasItem(location, DataType.Integer64))
            {
                instance = reader.Integer64(location);
                return true;
            }

            instance = default;
            return false;
        }

        public override bool Test(
            BigInteger instance,
            out string? invalidReason)
        {
            invalidReason = null;
            return true;
        }

        public override string Format(BigInteger instance)
        {
            return instance.ToString(NumberFormatInfo.InvariantInfo);
        }

        public override Result<BigInteger> Parse(
            string constructor,
            string text,
            Pear<BigInteger>? existing)
        {
            var view = Fragments.Create(text);
            var parse = Interpret.Integer(view);

            if (parse.Success)
                return parse;

            // An expression result is accepted only if it evaluates to a BigInteger. Otherwise the
            // original literal parse failure is returned, not the expression's error.
            var evaluate = Interpret.NumericExpression(view);

            if (evaluate.Success && evaluate.Value is BigInteger big)
                return evaluate.WithValue(big);

            return parse;
        }

        public override string DescribePrimary(Pear<BigInteger> pear)
        {
            if (pear.Item >= -BigIntFormatLimit && pear.Item <= BigIntFormatLimit)
                return pear.Item.ToString("N0");

            return pear.Item.ToString();
        }

        public override string DescribeSecondary(Pear<BigInteger> pear)
        {
            return $"{pear.Item.DigitCount()} digits";
        }

        public override BoundingBox BoundingBox(BigInteger instance)
        {
            // The explicit conversion to double gives infinity when the value is beyond double
            // range. The box spans from the origin to (x, x, x).
            var x = (double) instance;
            return new BoundingBox(0, 0, 0, x, x, x);
        }

        public override bool Length(BigInteger instance, out double length)
        {
            length = (double) instance;
            return true;
        }

        public override bool Area(BigInteger instance, out double area)
        {
            // The square is never negative, so it is multiplied by Sign to keep the sign; for
            // example, -3 gives -9.
            area = instance.Sign * (double) (instance * instance);
            return true;
        }

        public override bool Volume(BigInteger instance, out double volume)
        {
            // A cube keeps its sign naturally, so -3 gives -27.
            volume = (double) (instance * instance * instance);
            return true;
        }
    }
}
