/*
 * Gives System.Numerics.Complex values their equality, ordering, text, storage, parsing and
 * measurement behaviour. The primary description and the value display share one layout, real part
 * then " + i·" then imaginary part, and Show depends on that layout to place hover details at the
 * right character offsets. Parsing goes through the general numeric expression interpreter and
 * widens real results to complex numbers. Geometric transforms and the length, area and volume
 * queries treat the number as the point (real, imaginary) in the XY plane.
 */
using System;
using System.Numerics;
using Grasshopper2.Data;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using GrasshopperIO.DataBase;
using static Grasshopper2.Prose;
using Rhino.Geometry;
using RhinoTransform = Rhino.Geometry.Transform;

namespace Grasshopper2.Types.Assistants
{
  /// <summary>
  /// Assistant for the <see cref="Complex"/> type.
  /// </summary>
  public sealed class ComplexTypeAssistant : TypeAssistant<Complex>
  {
    /// <inheritdoc/>
    public override IIcon Icon { get; } = StandardIcons.Parameters.Complex;

    /// <inheritdoc/>
    public ComplexTypeAssistant()
      : base("complex number")
    {
    }

    /// <inheritdoc/>>
    public override bool Same(Complex a, Complex b)
    {
      return a.Equals(b);
    }

    /// <inheritdoc/>>
    public override int Sort(Complex a, Complex b)
    {
      // Doubling the real comparison lets it outweigh the imaginary one: with -1/0/1 results,
      // a=(1,5) and b=(2,0) give -2+1 = -1, so the imaginary part only breaks ties on equal real
      // parts.
      return (a.Real).CompareTo(b.Real) * 2 +
             (a.Imaginary).CompareTo(b.Imaginary);
    }

    /// <inheritdoc/>>
    public override Text Text(Complex instance)
    {
      return Prose.Text.Create(instance.Real, " + i·", instance.Imaginary);
    }

    /// <inheritdoc/>>
    public override Complex Copy(Complex instance)
    {
      return instance; // because we're a struct
    }

    /// <inheritdoc/>
    public override IValueDisplay Show(Pear<Complex> pear)
    {
      var display = new DefaultValueDisplay<Complex>(pear, this.DescribeLazyBoth(pear, null, null));
      if (pear != null)
      {
        var re = FormatMid.Format(pear.Item.Real);
        var im = FormatMid.Format(pear.Item.Imaginary);
        AddComponentDetail(display, 0, re, pear.Item.Real);
        // The imaginary fragment starts after the real text and the five characters of " + i·",
        // matching the string DescribePrimary builds.
        AddComponentDetail(display, re.Length + 5, im, pear.Item.Imaginary);
      }

      return display;
    }

    private static void AddComponentDetail(DefaultValueDisplay<Complex> proxy, int start, string fragment, double value)
    {
      var full = value.ToString("R");
      // A detail is added only when the round-trip text is longer than the shown fragment, e.g. a
      // fragment "3.142" for a full "3.141592653589793".
      if (full.Length <= fragment.Length)
      {
        return;
      }

      proxy.AddDetail(start, fragment, full);
    }

    /// <inheritdoc/>>
    public override bool Write(IWriter writer, Name location, Complex instance)
    {
      writer.Complex128(location, instance);
      return true;
    }

    /// <inheritdoc/>>
    public override bool Read(IReader reader, Name location, out Complex instance)
    {
      if (reader.HasItem(location, DataType.Complex128))
      {
        instance = reader.Complex128(location);
        return true;
      }

      // A missing item or an item of another data type yields zero and false.
      instance = default;
      return false;
    }

    /// <inheritdoc/>>
    public override bool Test(Complex instance, out string invalidReason)
    {
      var issues = new Sentence();
      Validity.Describe(issues, instance);

      // An empty sentence means no issues, and the result depends only on the issue count.
      invalidReason = (string)issues; 
      return issues.Count == 0;
    }

    /// <inheritdoc/>>
    public override string DescribePrimary(Pear<Complex> pear)
    {
      var re = FormatMid.Format(pear.Item.Real);
      var im = FormatMid.Format(pear.Item.Imaginary);
      return re + " + i·" + im;
    }

    /// <inheritdoc/>>
    public override string DescribeSecondary(Pear<Complex> pear)
    {
      var mn = FormatMin.Format(pear.Item.Magnitude);
      var ph = FormatMin.Format(pear.Item.Phase);
      return "m:" + mn + " φ:" + ph;
    }

    /// <inheritdoc/>>
    public override string Format(Complex instance)
    {
      var re = FormatMax.Format(instance.Real);
      var im = FormatMax.Format(instance.Imaginary);
      return re + " + i·" + im;
    }

    /// <inheritdoc/>>
    public override Result<Complex> Parse(string constructor, string text, Pear<Complex> existing)
    {
      // The interpreter may yield a complex, double or BigInteger value; reals are widened with a
      // zero imaginary part.
      var result = Interpret.NumericExpression(Fragments.Create(text), default);
      if (result.Success)
      {
        if (result.Value is Complex nc)
        {
          return result.WithValue(nc);
        }

        if (result.Value is double d)
        {
          return result.WithValue(new Complex(d, 0));
        }

        if (result.Value is BigInteger bi)
        {
          return result.WithValue(new Complex((double)bi, 0));
        }
      }

      // Any other value type leaves the result's status as it is but replaces the value with zero.
      return result.WithValue(default(Complex));
    }

    /// <inheritdoc/>
    public override object Transform(Complex instance, RhinoTransform matrix)
    {
      // The imaginary part maps to Y and Z is dropped after transforming, so any transform out of
      // the XY plane loses its Z component.
      var pt = new Point3d(instance.Real, instance.Imaginary, 0);
      pt.Transform(matrix);
      return new Complex(pt.X, pt.Y);
    }

    /// <inheritdoc/>>
    public override bool Length(Complex instance, out double length)
    {
      length = instance.Magnitude;
      return true;
    }

    /// <inheritdoc/>>
    public override bool Area(Complex instance, out double area)
    {
      // For 3+4i, the length is 5, the area is 3·4 = 12 and the volume is 12·5 = 60; the sign
      // follows the parts, so the area and volume can be negative.
      area = instance.Real * instance.Imaginary;
      return true;
    }

    /// <inheritdoc/>>
    public override bool Volume(Complex instance, out double volume)
    {
      volume = instance.Real * instance.Imaginary * instance.Magnitude;
      return true;
    }
  }
}
