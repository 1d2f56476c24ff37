/*
 * Supports System.DateTime values: equality and ordering use the struct's own operators and
 * CompareTo. Text stores the raw tick count as a big integer, while descriptions and Format choose
 * coarser or finer text depending on whether the value has a time part. The fixed reference date
 * built in Read is also the origin that Length measures days from.
 */
using System;
using System.Numerics;
using Grasshopper2.Data;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using GrasshopperIO.DataBase;

namespace Grasshopper2.Types.Assistants
{
  /// <summary>
  /// Assistant for the native <see cref="DateTime"/> struct.
  /// </summary>
  public sealed class DateTimeTypeAssistant : TypeAssistant<DateTime>
  {
    /// <inheritdoc/>
    public override IIcon Icon { get; } = StandardIcons.Parameters.Date;

    /// <inheritdoc/>
    public DateTimeTypeAssistant()
      : base("date")
    {
    }

    /// <inheritdoc/>>
    public override bool Same(DateTime a, DateTime b)
    {
      return a == b;
    }

    /// <inheritdoc/>>
    public override int Sort(DateTime a, DateTime b)
    {
      return a.CompareTo(b);
    }

    /// <inheritdoc/>>
    public override Prose.Text Text(DateTime instance)
    {
      // Ticks are the 100-nanosecond count from the DateTime epoch, so the text keeps full
      // precision.
      return Prose.Text.Create("date:", new BigInteger(instance.Ticks));
    }

    /// <inheritdoc/>>
    public override DateTime Copy(DateTime instance)
    {
      return instance; // Because DateTime is a struct
    }

    /// <inheritdoc/>>
    public override bool Write(IWriter writer, Name location, DateTime instance)
    {
      writer.DateTime(location, instance);
      return true;
    }

    /// <inheritdoc/>>
    public override bool Read(IReader reader, Name location, out DateTime instance)
    {
      if (reader.HasItem(location, DataType.DateTime64))
      {
        instance = reader.DateTime(location);
        return true;
      }

      // A missing or differently typed item yields the fixed reference date and false.
      instance = new DateTime(2000, 1, 1);
      return false;
    }

    /// <inheritdoc/>>
    public override string DescribePrimary(Pear<DateTime> pear)
    {
      var d = pear.Item;
      var date = new DateTime(d.Year, d.Month, d.Day);
      // A value at exact midnight shows the date only.
      if (d == date)
      {
        return d.ToString("yyyy MMM d");
      }

      date = new DateTime(d.Year, d.Month, d.Day, d.Hour, d.Minute, d.Second);
      // Under 2 ms is treated as whole seconds: 14:05:09.001 shows "(14:05:09)", while
      // 14:05:09.250 falls through to "(14:05:09 +250ms)".
      if (d == date || d.Millisecond < 2)
      {
        return d.ToString("yyyy MMM d (HH:mm:ss)");
      }

      return d.ToString("yyyy MMM d (HH:mm:ss +") + d.Millisecond.ToString() + "ms)";
    }

    /// <inheritdoc/>>
    public override string DescribeSecondary(Pear<DateTime> pear)
    {
      // Unspecified kinds give no secondary description.
      return pear.Item.Kind switch
      {
        DateTimeKind.Utc => "UTC",
        DateTimeKind.Local => "Local",
        _ => null
      };
    }

    /// <inheritdoc/>>
    public override string Format(DateTime instance)
    {
      // In custom formats "/" is the culture's date separator, so the output separator may differ
      // from a slash.
      if (instance.Date == instance)
      {
        return instance.ToString("yyyy/MMM/dd");
      }

      return instance.ToString("yyyy/MMM/dd HH:mm:ss");
    }

    /// <inheritdoc/>>
    public override Result<DateTime> Parse(string constructor, string text, Pear<DateTime> existing)
    {
      return Interpret.Date(Fragments.Create(text));
    }

    /// <inheritdoc/>>
    public override bool Length(DateTime instance, out double length)
    {
      // The length is a signed day count, so values before the reference date give negative
      // lengths and time of day adds fractional days.
      var ts = instance - new DateTime(2000, 1, 1);
      length = ts.TotalDays;
      return true;
    }
  }
}
