/*
 * Provides support for boolean values: comparison, storage, text and parsing. For bounding box,
 * length, area and volume, true is treated as a unit and false as nothing.
 */
using Rhino.Geometry;

using Grasshopper2.Data;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using GrasshopperIO.DataBase;

namespace Grasshopper2.Types.Assistants
{
    public sealed class BooleanTypeAssistant : TypeAssistant<bool>
    {
        public override IIcon Icon { get; } = StandardIcons.Parameters.Boolean;

        public BooleanTypeAssistant() : base("boolean")
        {
        }

        public override bool Same(bool a, bool b)
        {
            return a == b;
        }

        public override int Sort(bool a, bool b)
        {
            return a.CompareTo(b);
        }

        public override Prose.Text Text(bool instance)
        {
            // The value part uses .NET's bool text, so this yields "bool:True" or "bool:False".
            return Prose.Text.Create("bool:" + instance);
        }

        public override bool Copy(bool instance)
        {
            return instance;
        }

        public override bool Write(
            IWriter writer,
            Name location,
            bool instance)
        {
            writer.Boolean(location, instance);
            return true;
        }

        public override bool Read(
            IReader reader,
            Name location,
            out bool instance)
        {
            // Only a stored boolean is accepted; other stored types fail with false rather than
            // being converted.
            if (reader.HasItem(location, DataType.Boolean))
            {
                instance = reader.Boolean(location);
                return true;
            }

            instance = default;
            return false;
        }

        public override string DescribePrimary(Pear<bool> pear)
        {
            // DescribePrimary is capitalised while Format below writes lowercase "true"/"false".
            return pear.Item ? "True" : "False";
        }

        public override string Format(bool instance)
        {
            return instance ? "true" : "false";
        }

        public override Result<bool> Parse(
            string constructor,
            string text,
            Pear<bool>? existing)
        {
            // The constructor and any existing value are ignored; the result depends on the text
            // alone.
            return Interpret.Boolean(Fragments.Create(text));
        }

        public override BoundingBox BoundingBox(bool instance)
        {
            // true gives a unit cube from the origin and false gives an empty box, matching the 1
            // or 0 that Length, Area and Volume report.
            return instance ? new BoundingBox(0, 0, 0, 1, 1, 1) : Rhino.Geometry.BoundingBox.Empty;
        }

        public override bool Length(bool instance, out double length)
        {
            length = instance ? 1 : 0;
            return true;
        }

        public override bool Area(bool instance, out double area)
        {
            area = instance ? 1 : 0;
            return true;
        }

        public override bool Volume(bool instance, out double volume)
        {
            volume = instance ? 1 : 0;
            return true;
        }
    }
}
