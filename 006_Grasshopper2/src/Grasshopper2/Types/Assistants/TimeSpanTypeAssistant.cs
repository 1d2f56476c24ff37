/*
 * Lets TimeSpan durations work as a Grasshopper data type. They compare by value, are stored as a
 * 64-bit tick count, are shown as a clock time with an optional day count, and are measured as a
 * length in days.
 */
using System;
using Grasshopper2.Data;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI.Icon;
using GrasshopperIO;

namespace Grasshopper2.Types.Assistants
{
    public sealed class TimeSpanTypeAssistant : TypeAssistant<TimeSpan>
    {
        public override IIcon Icon { get; } = StandardIcons.Parameters.Time;
        public TimeSpanTypeAssistant() : base("duration")
        {
        }

        public override bool Same(TimeSpan a, TimeSpan b)
        {
            return a == b;
        }

        public override int Sort(TimeSpan a, TimeSpan b)
        {
            return a.CompareTo(b);
        }

        public override Prose.Text Text(TimeSpan instance)
        {
            return Prose.Text.Create("time:", new System.Numerics.BigInteger(instance.Ticks));
        }

        public override TimeSpan Copy(TimeSpan instance)
        {
            return instance;
        }
        public override bool Write(IWriter writer, Name location, TimeSpan instance)
        {
            // Ticks are the smallest TimeSpan unit, so writing them and reading them back loses
            // nothing.
            writer.Integer64(location, instance.Ticks);
            return true;
        }
        public override bool Read(IReader reader, Name location, out TimeSpan instance)
        {
            // The item must be stored as a 64-bit integer. Any other stored type counts as
            // missing.
            if (reader.HasItem(location, GrasshopperIO.DataBase.DataType.Integer64))
            {
                instance = new TimeSpan(reader.Integer64(location));
                return true;
            }
            instance = default(TimeSpan);
            return false;
        }

        public override string DescribePrimary(Pear<TimeSpan> pear)
        {
            return Format(pear.Item);
        }

        public override string Format(TimeSpan instance)
        {
            // The hh:mm:ss custom format drops the sign, so it is added back by hand. Minus 90
            // minutes shows as "-01:30:00". With days, the sign rides on Days: -26 hours gives "-1
            // days 02:00:00".
            var text = instance.ToString("hh':'mm':'ss");
            if (instance.Days == 0)
                return instance < TimeSpan.Zero ? "-" + text : text;
            return instance.Days.ToString() + " days " + text;
        }

        public override Result<TimeSpan> Parse(string constructor, string text, Pear<TimeSpan> existing)
        {
            return Interpret.Time(Fragments.Create(text, Fragmentation.Default));
        }
        public override bool Length(TimeSpan instance, out double length)
        {
            // The length is the total in days, so 12 hours gives 0.5.
            length = instance.TotalDays;
            return true;
        }
    }
}
