/*
 * Lets complex numbers take part in the data system. It covers comparing, sorting, formatting and
 * parsing them. Values are stored as a typed Complex128 entry. Geometric queries treat a value as
 * the point (real, imaginary) in the XY plane. Format writes the "a + i·b" form that Parse splits
 * on '+' to read back.
 */
using System.Numerics;
using Grasshopper.Data;
using Grasshopper.Display;
using Grasshopper.Types.Assistant;
using GrasshopperIO;
using GrasshopperIO.DataBase;
using Prose;
using Rhino;
using Rhino.Geometry;

namespace Grasshopper.Types.Assistants
{
    public sealed class ComplexTypeAssistant : TypeAssistant<Complex>
    {
        public ComplexTypeAssistant() : base("Complex")
        {
        }

        public override bool Same(Complex a, Complex b)
        {
            return a.Equals(b);
        }

        /// <summary>
        /// The real comparison is doubled so it outweighs the imaginary one. For (1,5) against
        /// (2,0) the result is -1·2 + 1 = -1, so the imaginary part only decides when the real
        /// parts are equal.
        /// </summary>
        public override int Sort(Complex a, Complex b)
        {
            return a.Real.CompareTo(b.Real) * 2 + a.Imaginary.CompareTo(b.Imaginary);
        }

        public override Prose.Text Text(Complex instance)
        {
            return Prose.Text.Create(instance.Real, " + i·", instance.Imaginary);
        }

        public override Complex Copy(Complex instance)
        {
            return instance;
        }

        /// <summary>
        /// The default description proxy is used, with the exact formatted value as a subscript; an
        /// empty pear gets no subscript.
        /// </summary>
        public override IDisplayProxy? Show(Pear<Complex> pear)
        {
            var s = pear.IsEmpty ? null : Format(pear.Item);
            IDisplayProxy proxy = new DefaultDescriptionDisplayProxy<Complex>(pear, this.DescribeLazyBoth(pear))
            {
                Subscript = s
            };

            return proxy;
        }

        public override bool Write(IWriter writer, Name location, Complex instance)
        {
            writer.Complex128(location, instance);
            return true;
        }

        /// <summary>
        /// Read succeeds only when the entry exists with the Complex128 type; otherwise the value
        /// is zero and the result false.
        /// </summary>
        public override bool Read(IReader reader, Name location, out Complex instance)
        {
            if (reader.HasItem(location, DataType.Complex128))
            {
                instance = reader.Complex128(location);
                return true;
            }

            instance = 0;
            return false;
        }

        public override bool Test(Complex instance, out string? invalidReason)
        {
            if (IsNaN(instance))
            {
                invalidReason = "Value is non-numeric";
                return false;
            }

            invalidReason = null;
            return true;
        }

        /// <summary>
        /// Flags NaN as well as infinite parts and both of Rhino's unset markers, so any part that
        /// is not a usable finite number fails Test.
        /// </summary>
        public static bool IsNaN(Complex value)
        {
            if (double.IsNaN(value.Real))
                return true;

            if (double.IsNaN(value.Imaginary))
                return true;

            if (double.IsInfinity(value.Real))
                return true;

            if (double.IsInfinity(value.Imaginary))
                return true;

            if (value.Real.Equals(RhinoMath.UnsetValue))
                return true;

            if (value.Imaginary.Equals(RhinoMath.UnsetValue))
                return true;

            if (value.Real.Equals(RhinoMath.UnsetSingle))
                return true;

            if (value.Imaginary.Equals(RhinoMath.UnsetSingle))
                return true;

            return false;
        }

        public override string? DescribePrimary(Pear<Complex> pear)
        {
            string a = _formatMid.Format(pear.Item.Real);
            string b = _formatMid.Format(pear.Item.Imaginary);
            return a + " + i·" + b;
        }

        /// <summary>
        /// Polar form: the magnitude and the phase, in radians as returned by Complex.Phase.
        /// </summary>
        public override string? DescribeSecondary(Pear<Complex> pear)
        {
            string m = _formatLow.Format(pear.Item.Magnitude);
            string p = _formatLow.Format(pear.Item.Phase);
            return "m:" + m + " φ:" + p;
        }

        /// <summary>
        /// The "R" format keeps full precision, so Parse can read the text back to the same value.
        /// </summary>
        public override string Format(Complex instance)
        {
            return $"{instance.Real:R} + i·{instance.Imaginary:R}";
        }

        /// <summary>
        /// Sums every term split on '+', ignoring spaces. A term containing 'i' is imaginary once
        /// the multiplication markers around the i are removed. For example "3 + i·4" gives the
        /// terms 3 and 4i, which make (3, 4). Only '+' separates terms.
        /// </summary>
        public override bool Parse(string text, out Complex instance, out ParseFailure? failure)
        {
            string[] parts = text.Split('+');
            instance = Complex.Zero;
            for (var i = 0; i < parts.Length; i++)
            {
                string item = parts[i].Replace(" ", string.Empty);
                bool imag = item.Contains("i");
                if (imag)
                {
                    item = item.Replace("i·", string.Empty);
                    item = item.Replace("·i", string.Empty);

                    item = item.Replace("i*", string.Empty);
                    item = item.Replace("*i", string.Empty);

                    item = item.Replace("i×", string.Empty);
                    item = item.Replace("×i", string.Empty);
                }

                if (!Maths.Parse(item, out double number))
                {
                    // The message string converts to a ParseFailure, and the output is reset so no
                    // partial sum is returned.
                    failure = $"Part '{item}' of notation cannot be parsed.";
                    instance = default;
                    return false;
                }

                if (imag)
                {
                    instance += new Complex(0, number);
                }
                else
                {
                    instance += new Complex(number, 0);
                }
            }

            failure = null;
            return true;
        }

        /// <summary>
        /// The value is transformed as the point (real, imaginary, 0), and any resulting Z is
        /// dropped.
        /// </summary>
        public override object Transform(Complex instance, Transform matrix)
        {
            var p = new Point3d(instance.Real, instance.Imaginary, 0);
            p.Transform(matrix);
            return new Complex(p.X, p.Y);
        }

        public override bool Length(Complex instance, out double length)
        {
            length = instance.Magnitude;
            return true;
        }

        /// <summary>
        /// Both Area and Volume are computed directly from the components and magnitude, and always
        /// succeed, even for NaN input.
        /// </summary>
        public override bool Area(Complex instance, out double area)
        {
            area = instance.Real * instance.Imaginary;
            return true;
        }

        public override bool Volume(Complex instance, out double volume)
        {
            volume = instance.Real * instance.Imaginary * instance.Magnitude;
            return true;
        }
    }
}
