/*
 * Defines how plain numbers behave: exact equality and ordering, formatting and parsing through
 * the shared numeric format and interpreter, 64-bit storage, validity testing, and length, area
 * and volume derived from the value itself. Show builds the default display and, for a non-null
 * item, adds the round-trip text as a detail when that text is longer than the primary text that
 * is shown.
 */
using System;
using Rhino;
using GrasshopperIO;
using GrasshopperIO.DataBase;
using Grasshopper2.Data;
using Grasshopper2.UI.Icon;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Types.Assistant;

namespace Grasshopper2.Types.Assistants
{
  public sealed class DoubleTypeAssistant : Assistant.TypeAssistant<double>
  {
    public override IIcon Icon { get; } = StandardIcons.Parameters.Number;
    public DoubleTypeAssistant() : base("number") { }

    /// <summary>
    /// Equals treats NaN as equal to NaN, unlike ==, so two NaN items count as the same.
    /// </summary>
    public override bool Same(double a, double b) => a.Equals(b);

    public override int Sort(double a, double b) => a.CompareTo(b);

    public override Prose.Text Text(double instance) => Prose.Text.Create(instance);
    public override double Copy(double instance) => instance;

    public override Assistant.IValueDisplay Show(Pear<double> pear)
    {
      var lazy = this.DescribeLazyBoth(pear);
      var k = new Assistant.DefaultValueDisplay<double>(pear, lazy);

      if (pear is not null)
      {
        string a = lazy.Primary.Display(out _);
        string b = pear.Item.ToString("R");

        // The detail appears only when the round-trip "R" text is longer than the displayed text,
        // that is, when the display dropped digits.
        if (b.Length > a.Length)
          k.AddDetail(0, a, b);
      }
      return k;
    }
    public override bool Write(IWriter writer, Name location, double instance)
    {
      writer.Number64(location, instance);
      return true;
    }

    public override bool Read(IReader reader, Name location, out double instance)
    {
      // Only a 64-bit float entry is accepted; anything else yields 0 and reports failure.
      if (reader.HasItem(location, DataType.Float64))
      {
        instance = reader.Number64(location);
        return true;
      }
      instance = 0d;
      return false;
    }

    public override bool Test(double instance, out string invalidReason)
    {
      var snt = new UI.Sentence();
      Validity.Describe(snt, instance);
      invalidReason = (string)snt;

      // The value is valid exactly when Validity.Describe adds no sentences; otherwise the
      // sentence text becomes the reason.
      return snt.Count == 0;
    }

    /// <summary>
    /// Infinities and Rhino's unset markers count as not-a-number here, along with real NaN; the
    /// single-precision marker is widened to double before the comparison.
    /// </summary>
    public static bool IsNaN(double value) => double.IsNaN(value)
                                           || double.IsInfinity(value)
                                           || value.Equals(RhinoMath.UnsetValue)
                                           || value.Equals((double)RhinoMath.UnsetSingle);


    public override string DescribePrimary(Pear<double> pear) => FormatMax.Format(pear.Item);
    public override string DescribeSecondary(Pear<double> pear)
    {
      string primary = FormatMax.Format(pear.Item);
      string special = _intentSpecial.Format(pear.Item);

      // Returns null when the alternative format renders the same text as the primary, so a
      // secondary line appears only when it differs.
      return string.Equals(primary, special) ? null : special;
    }

    public override string Format(double instance) => FormatMax.Format(instance);
    private static NumberFormat _intentSpecial = FormatMax.Modify(false, true, true, true, true);

    public override Result<double> Parse(string constructor, string text, Pear<double> existing)
    {
      // Constructor and existing are ignored; only the text is split into fragments and read as a
      // number.
      return Interpret.Number(Fragments.Create(text, Fragmentation.Default));
    }

    public override bool Length(double instance, out double length)
    {
      length = instance;
      return true;
    }

    public override bool Area(double instance, out double area)
    {
      // Squaring would lose the sign, so Sign restores it: -3 gives an area of -9, while the
      // volume keeps its sign on its own, -3 giving -27.
      area = Math.Sign(instance) * (instance * instance);
      return true;
    }

    public override bool Volume(double instance, out double volume)
    {
      volume = instance * instance * instance;
      return true;
    }
  }
}
