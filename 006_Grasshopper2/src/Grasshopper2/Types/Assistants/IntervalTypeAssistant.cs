/*
 * Gives Rhino intervals their type behaviour: equality, ordering, display and formatting, storage,
 * validity testing, parsing, and measures based on the signed length. Parse hands interval-aware
 * fragments to the interpreter. Test and DescribeSecondary both report validity; Test does so
 * through a sentence filled by Validity.Describe.
 */
using Rhino.Geometry;
using static Grasshopper2.Prose;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Math = System.Math;

namespace Grasshopper2.Types.Assistants
{
  public sealed class IntervalTypeAssistant : TypeAssistant<Interval>
  {
    public override IIcon Icon { get; } = StandardIcons.Parameters.Interval;

    public IntervalTypeAssistant() : base("interval")
    {
    }

    public override bool Same(Interval a, Interval b)
    {
      return a == b;
    }

    public override int Sort(Interval a, Interval b)
    {
      // The start comparison is doubled so it decides the order, and length only breaks ties: a
      // start result of -2 plus a length result of +1 still sorts first.
      return a.T0.CompareTo(b.T0) * 2 + a.Length.CompareTo(b.Length);
    }

    public override Text Text(Interval instance)
    {
      return Grasshopper2.Prose.Text.Create("interval:", instance.T0, ",", instance.T1);
    }

    public override Interval Copy(Interval instance)
    {
      return instance;
    }

    public override bool Write(GrasshopperIO.IWriter writer, GrasshopperIO.Name location, Interval instance)
    {
      writer.Interval(location, instance);

      return true;
    }

    public override bool Read(GrasshopperIO.IReader reader, GrasshopperIO.Name location, out Interval instance)
    {
      // Any item present at the location is read as an interval, without checking its stored type.
      if (reader.HasItem(location))
      {
        instance = reader.Interval(location);
        
        return true;
      }

      instance = default;

      return false;
    }

    public override bool Test(Interval instance, out string? invalidReason)
    {
      var v = new Sentence();

      Validity.Describe(v, instance, false, false, false);

      // An empty sentence means no problems were found, so its count decides the result.
      invalidReason = (string) v;

      return v.Count == 0;
    }

    public override string DescribePrimary(Pear<Interval> pear)
    {
      return Format(pear.Item);
    }

    public override string? DescribeSecondary(Pear<Interval> pear)
    {
      // The checks run in order, so an invalid interval is never called a singleton; null is
      // returned when none match.
      if (!pear.Item.IsValid)
        return "invalid";

      if (pear.Item.IsSingleton)
        return "singleton";

      if (pear.Item.IsIncreasing)
        return "increasing";

      if (pear.Item.IsDecreasing)
        return "decreasing";

      return default;
    }

    public override string Format(Interval instance)
    {
      string a = FormatMax.Format(instance.T0),
             b = FormatMax.Format(instance.T1);

      return a + " to " + b;
    }

    public override Result<Interval> Parse(string? constructor, string text, Pear<Interval> existing)
    {
      // The Intervals fragmentation splits the text so the interpreter can read both ends.
      return Interpret.Interval(Fragments.Create(text, Fragmentation.Intervals));
    }

    public override bool Length(Interval instance, out double length)
    {
      length = instance.Length;
      return true;
    }

    public override bool Area(Interval instance, out double area)
    {
      // Length is T1 minus T0 and is negative for decreasing intervals, so the sign is carried
      // into the area: a length of -2 gives -4.
      area = Math.Sign(instance.Length) * (instance.Length * instance.Length);
      return true;
    }

    public override bool Volume(Interval instance, out double volume)
    {
      volume = instance.Length * instance.Length * instance.Length;
      return true;
    }
  }
}
