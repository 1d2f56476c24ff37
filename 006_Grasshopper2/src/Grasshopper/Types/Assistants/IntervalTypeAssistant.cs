/*
 * Supplies interval handling for the type system: comparison, ordering, copying, text, storage,
 * validation, parsing and signed size measures. Area and volume are derived from the signed
 * interval length, so a decreasing interval gives negative values.
 */
using Grasshopper.Extensions;
using Grasshopper.Parameters.Special;
using Grasshopper.Types.Assistant;
using GrasshopperIO;
using Prose;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;

namespace Grasshopper.Types.Assistants
{
  /// <summary>
  /// Type assistant for numeric intervals.
  /// </summary>
  public sealed class IntervalTypeAssistant : TypeAssistant<Interval>
  {
    public IntervalTypeAssistant() : base("Interval") { }
    #region Base Implementation
    public override bool Same(Interval a, Interval b)
    {
      return a == b;
    }
    /// <summary>
    /// The start comparison is doubled so that it outweighs the length comparison when both are -1,
    /// 0 or 1; length only breaks ties. Example: if a starts earlier but is longer, the result is
    /// -2 + 1 = -1, so a sorts first.
    /// </summary>
    public override int Sort(Interval a, Interval b)
    {
      return (a.T0.CompareTo(b.T0) * 2) + a.Length.CompareTo(b.Length);
    }
    public override Text Text(Interval instance)
    {
      return Prose.Text.Create("interval:", instance.T0, ",", instance.T1);
    }
    public override Interval Copy (Interval instance)
    {
      return instance;
    }
    public override bool Write(IWriter writer, Name location, Interval instance)
    {
      writer.Interval(location, instance);
      return true;
    }
    public override bool Read(IReader reader, Name location, out Interval instance)
    {
      if (reader.HasItem(location))
      {
        instance = reader.Interval(location);
        return true;
      }
      instance = default(Interval);
      return false;
    }
    /// <summary>
    /// Only NaN ends are rejected, with the start checked before the end; reversed intervals pass.
    /// </summary>
    public override bool Test(Interval instance, out string invalidReason)
    {
      if (DoubleTypeAssistant.IsNaN(instance.T0))
      {
        invalidReason = "Interval start value is not valid.";
        return false;
      }
      if (DoubleTypeAssistant.IsNaN(instance.T1))
      {
        invalidReason = "Interval end value is not valid.";
        return false;
      }

      invalidReason = null;
      return true;
    }
    public override string DescribePrimary(Data.Pear<Interval> pear)
    {
      return Format(pear.Item);
    }
    /// <summary>
    /// The checks run from invalid to singleton to increasing to decreasing, and the first match
    /// wins; null means there is no label.
    /// </summary>
    public override string DescribeSecondary(Data.Pear<Interval> pear)
    {
      if (!pear.Item.IsValid)
        return "invalid";
      if (pear.Item.IsSingleton)
        return "singleton";
      if (pear.Item.IsIncreasing)
        return "increasing";
      if (pear.Item.IsDecreasing)
        return "decreasing";

      return null;
    }
    /// <summary>
    /// Both ends go through the same formatter and are joined by " to ".
    /// </summary>
    public override string Format(Interval instance)
    {
      string one = _formatHigh.Format(instance.T0);
      string two = _formatHigh.Format(instance.T1);
      return one + " to " + two;
    }
    public override bool Parse(string text, out Interval instance, out ParseFailure failure)
    {
      // The return value of Interpret is ignored; success depends only on whether the result is an
      // Interval.
      ValueObject.Interpret(text, Parser.Intervals, out object result);
      if (result is Interval obj)
      {
        failure = null;
        instance = obj;
        return true;
      }
      else
      {
        failure = ParseFromScratchFailure;
        instance = default(Interval);
        return false;
      }
    }
    public override bool Length(Interval instance, out double length)
    {
      length = instance.Length;
      return true;
    }

    public override bool Area(Interval instance, out double area)
    {
      // Example: an interval from 5 to 2 has length -3, which gives area -9 and volume -27.
      area = Math.Sign(instance.Length) * (instance.Length * instance.Length);
      return true;
    }

    public override bool Volume(Interval instance, out double volume)
    {
      volume = (instance.Length * instance.Length) * instance.Length;
      return true;
    }
    #endregion
  }
}
