/*
 * Supplies Grasshopper's type services for plain double values: equality, ordering, text
 * formatting and parsing, validity tests, 64-bit storage, and length, area and volume taken
 * directly from the number. Descriptions come from two number formats. The primary uses
 * _formatHigh, and the secondary uses _intentSpecial, a variant built from it, shown only when the
 * two texts differ. Show adds a round-trip subscript when the primary description hides digits.
 * Test and the static IsNaN together decide whether a number counts as set.
 */
using System;
using Grasshopper.Data;
using Grasshopper.Display;
using Grasshopper.Extensions;
using Grasshopper.Types.Assistant;
using Grasshopper.Types.Numeric;
using Grasshopper.UI;
using GrasshopperIO;
using GrasshopperIO.DataBase;
using Prose;

namespace Grasshopper.Types.Assistants
{
    public sealed class DoubleTypeAssistant : TypeAssistant<double>
    {
        #region variables

        /// <summary>
        /// Static and built from _formatHigh through Modify, so every assistant shares one
        /// instance. DescribeSecondary compares its output with that of _formatHigh.
        /// </summary>
        static NumberFormat _intentSpecial = _formatHigh.Modify(false, true, true, true, true);

        #endregion

        #region constructors

        public DoubleTypeAssistant() : base("Number") { }

        #endregion

        #region equality

        public override bool Same(double a, double b)
        {
            // double.Equals counts NaN as equal to NaN, unlike ==, and treats 0.0 and -0.0 as
            // equal.
            return a.Equals(b);
        }

        #endregion

        #region sorting

        public override int Sort(double a, double b)
        {
            // CompareTo places NaN before every other value, negative infinity included.
            return a.CompareTo(b);
        }

        #endregion

        #region formatting

        public override Text Text(double instance)
        {
            return Prose.Text.Create(instance);
        }

        #endregion

        #region descriptions

        public override double Copy(double instance)
        {
            return instance;
        }

        #endregion

        #region display

        public override IDisplayProxy Show(Pear<double> pear)
        {
            var description = this.DescribeLazyBoth(pear);

            string subscript = null;
            if (!pear.IsEmpty)
            {
                var value = pear.Item;

                // The round-trip form keeps every significant digit. It is kept only when longer
                // than the primary display text: 0.30000000000000004 beside a primary of 0.3 shows
                // a subscript, while 2.5 shows none.
                subscript = value.ToString("R");
                if (subscript.Length <= description.Primary.Display(out _).Length)
                    subscript = null;
            }

            return new DefaultDescriptionDisplayProxy<double>(pear, description) { Subscript = subscript };
        }

        #endregion

        #region serialisation

        public override bool Write(IWriter writer, Name location, double instance)
        {
            // Always written as a 64-bit number, so Write never reports failure.
            writer.Number64(location, instance);
            return true;
        }

        public override bool Read(IReader reader, Name location, out double instance)
        {
            // Missing data, or data of another type, yields false with instance set to 0.0.
            if (reader.HasItem(location, DataType.Number64))
            {
                instance = reader.Number64(location);
                return true;
            }

            instance = 0.0;
            return false;
        }

        #endregion

        #region test

        /// <summary>
        /// Check that a number is valid.
        /// </summary>
        /// <param name="instance">Number to check.</param>
        /// <param name="invalidReason">Description of the issue if the number is invalid.</param>
        /// <returns>True if the number is valid.</returns>
        public override bool Test(double instance, out string invalidReason)
        {
            // Infinity is checked before IsNaN so the message can name the sign. As a result, the
            // infinity check inside IsNaN never decides the outcome here.
            if (double.IsInfinity(instance))
            {
                if (double.IsPositiveInfinity(instance))
                    invalidReason = "Number is infinite: +∞";
                else
                    invalidReason = "Number is infinite: -∞";
                return false;
            }

            // Catches NaN and the two sentinel values.
            if (IsNaN(instance))
            {
                invalidReason = "Number is unset: NaN";
                return false;
            }

            invalidReason = null;
            return true;
        }

        /// <summary>
        /// Determine whether a value is unset or otherwise invalid.
        /// </summary>
        /// <remarks>Checks for: NaN, Infinity, and two unset sentinel values.</remarks>
        /// <param name="value">Value to check.</param>
        /// <returns>True if the value is invalid.</returns>
        public static bool IsNaN(double value)
        {
            return double.IsNaN(value)
                || double.IsInfinity(value)
                || value.Equals(-1.23432101234321E+308)
                || value.Equals(-1.2343210235867887E+38);
        }

        #endregion

        #region descriptions

        public override string DescribePrimary(Pear<double> pear)
        {
            return _formatHigh.Format(pear.Item);
        }

        public override string DescribeSecondary(Pear<double> pear)
        {
            var prim = _formatHigh.Format(pear.Item);
            var sec = _intentSpecial.Format(pear.Item);

            // Returns null when both formats print alike, so no secondary line repeats the
            // primary.
            return string.Equals(prim, sec) ? null : sec;
        }

        #endregion

        #region text

        public override string Format(double instance)
        {
            return _formatHigh.Format(instance);
        }

        public override bool Parse(string text, out double instance, out ParseFailure failure)
        {
            if (Maths.Parse(text, out instance))
            {
                failure = null;
                return true;
            }

            // The inherited ParseFromScratchFailure is the only failure reported, because
            // Maths.Parse gives back no detail.
            failure = ParseFromScratchFailure;
            return false;
        }

        #endregion

        #region utility

        public override bool Length(double instance, out double length)
        {
            // The number itself is its length, with its sign kept.
            length = instance;
            return true;
        }

        public override bool Area(double instance, out double area)
        {
            // The square carries the sign of the input: -3 gives -9, 3 gives 9, and 0 gives 0.
            area = Math.Sign(instance) * (instance * instance);
            return true;
        }

        public override bool Volume(double instance, out double volume)
        {
            // Cubing keeps the sign by itself: -3 gives -27.
            volume = instance * instance * instance;
            return true;
        }

        #endregion
    }
}
