/*
 * Lets DateTime values take part in the data system. It covers comparing, ordering, saving and
 * loading dates, describing them at the precision they carry, and parsing them from text. The
 * first of January 2000 is used both as the fallback value when reading fails and as the origin
 * for Length.
 */
using System;
using System.Numerics;
using Grasshopper.Data;
using Grasshopper.Data.Actual;
using Grasshopper.Types.Assistant;
using GrasshopperIO;
using GrasshopperIO.DataBase;
using Prose;

namespace Grasshopper.Types.Assistants
{
    public sealed class DateTimeTypeAssistant : TypeAssistant<DateTime>
    {
        public DateTimeTypeAssistant() : base("Date")
        {
        }

        /// <summary>
        /// Uses DateTime equality, which compares ticks only, so equal instants with different Kind
        /// count as the same.
        /// </summary>
        public override bool Same(DateTime a, DateTime b)
        {
            return a == b;
        }

        public override int Sort(DateTime a, DateTime b)
        {
            return a.CompareTo(b);
        }

        /// <summary>
        /// The tick count is written as a BigInteger, giving the exact value as a single integer.
        /// </summary>
        public override Text Text(DateTime instance)
        {
            return Prose.Text.Create("date:", new BigInteger(instance.Ticks));
        }

        public override DateTime Copy(DateTime instance)
        {
            return instance;
        }

        public override bool Write(IWriter writer, Name location, DateTime instance)
        {
            writer.DateTime(location, instance);
            return true;
        }

        public override bool Read(IReader reader, Name location, out DateTime instance)
        {
            if (reader.HasItem(location, DataType.DateTime))
            {
                instance = reader.DateTime(location);
                return true;
            }

            // Read falls back to the first of January 2000 when no DateTime entry is found.
            instance = new DateTime(2000, 1, 1);
            return false;
        }

        /// <summary>
        /// Chooses the shortest description that keeps the value's precision. A midnight value
        /// shows only the date, and whole seconds add the time. Anything finer adds milliseconds,
        /// so 14:30:05.250 shows as "(14:30:05 +250ms)".
        /// </summary>
        public override string DescribePrimary(Pear<DateTime> pear)
        {
            var now = pear.Item;
            var onlyDate = new DateTime(now.Year, now.Month, now.Day);
            if (now == onlyDate)
                return now.ToString("yyyy MMM d");

            onlyDate = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
            if (now == onlyDate)
                return now.ToString("yyyy MMM d (HH:mm:ss)");

            return now.ToString("yyyy MMM d (HH:mm:ss +") + now.Millisecond + "ms)";
        }

        /// <summary>
        /// Unspecified Kind gives no secondary text.
        /// </summary>
        public override string? DescribeSecondary(Pear<DateTime> pear)
        {
            switch (pear.Item.Kind)
            {
                case DateTimeKind.Utc:
                    return "UTC";

                case DateTimeKind.Local:
                    return "Local";
           }

           return null;
        }

        public override string Format(DateTime instance)
        {
            return base.Format(instance);
        }

        /// <summary>
        /// DateTime.TryParse follows the current culture, so the accepted formats depend on it.
        /// </summary>
        public override bool Parse(string text, out DateTime instance, out ParseFailure? failure)
        {
            if (DateTime.TryParse(text, out instance))
            {
                failure = null;
                return true;
            }

            failure = ParseFromScratchFailure;
            return false;
        }

        /// <summary>
        /// Reports days since the first of January 2000 as a fraction. The eleventh of January 2000
        /// gives 10, and earlier dates give negative values.
        /// </summary>
        public override bool Length(DateTime instance, out double length)
        {
            var ts = instance - new DateTime(2000, 1, 1);
            length = ts.TotalDays;
            return true;
        }
    }
}
