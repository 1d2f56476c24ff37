/*
 * Lets NTuple values act as a Grasshopper data type: equality and ordering come from the tuple
 * itself, storage goes through the storable writer and reader, and every tuple passes Test. For
 * text and transforms, each element is handled by whatever assistant TypeAssistantServer finds for
 * it, so nested values are printed and transformed by their own assistants. Copy returns the same
 * instance.
 */
using GrasshopperIO;
using static Prose;
using System;
using Eto.Drawing;
using Grasshopper.Data;
using Grasshopper.Display;
using Grasshopper.Data.Meta;
using Grasshopper.Preview;
using Grasshopper.Types.Assistant;
using Grasshopper.Types.Numeric;
using Grasshopper.UI;
using Rhino.Geometry;

namespace Grasshopper.Types.Assistants
{
    public sealed class NTupleTypeAssistant : TypeAssistant<NTuple>
    {
        public NTupleTypeAssistant() : base("Tuple")
        {
        }

        public override bool Same(NTuple a, NTuple b)
        {
            return a.Equals(b);
        }

        public override int Sort(NTuple a, NTuple b)
        {
            return a.CompareTo(b);
        }

        /// <summary>
        /// Builds text such as &lt;a:1, b:∅&gt;. Each element is its name and a colon, then ∅ if
        /// its pear is empty. Otherwise it uses the text from the assistant found for the pear's
        /// declared Type, or the value's ToString when no assistant is registered for that type.
        /// </summary>
        public override Text Text(NTuple instance)
        {
            var values = (Text) "<";
            for (int i = 0; i < instance.Count; i++)
            {
                var element = Prose.Text.Create(instance.Name(i) + ":");

                var pear = instance.Pear(i);
                if (pear.IsEmpty)
                {
                    element += "∅";
                }
                else
                {
                    var value = pear.Item;
                    var type = TypeAssistantServer.FindByType(pear.Type);
                    if (type != null)
                        element += type.Text(value);
                    else
                        element += Prose.Text.Create(value.ToString());
                }

                // The separator goes before every element except the first, so the result has no
                // leading or trailing comma.
                if (i > 0)
                    values += ", ";

                values += element;
            }

            return values + ">";
        }

        public override NTuple Copy(NTuple instance)
        {
            return instance;
        }

        public override bool Write(IWriter writer, Name location, NTuple instance)
        {
            writer.Storable(location, instance);
            return true;
        }

        public override bool Read(IReader reader, Name location, out NTuple instance)
        {
            instance = reader.Storable<NTuple>(location);
            return instance != null;
        }

        public override bool Test(NTuple instance, out string invalidReason)
        {
            invalidReason = null;
            return true;
        }

        public override string DescribePrimary(Pear<NTuple> pear)
        {
            switch (pear.Item.Count)
            {
                case 0:
                    return "empty tuple";
                case 1:
                    return "tuple of 1 value";
                default:
                    return $"tuple of {pear.Item.Count} values";
            }
        }

        /// <summary>
        /// A tuple's length is its element count, so a three-element tuple has length 3.
        /// </summary>
        public override bool Length(NTuple instance, out double length)
        {
            length = instance.Count;
            return true;
        }

        /// <summary>
        /// Rebuilds the tuple with the same names and order. Each element is first copied as it is,
        /// then replaced by a transformed pear only if an assistant is found for its value and that
        /// assistant reports ZupportsTransform. Empty elements and elements with no such assistant
        /// pass through unchanged.
        /// </summary>
        public override object Transform(NTuple instance, Transform matrix)
        {
            var values = new (string, IPear)[instance.Count];
            // Starts at -1 because the index is incremented at the top of each pass, before the
            // continue for empty pears can skip the rest of the loop.
            int i = -1;
            foreach (var (name, pear) in instance.Elements)
            {
                i += 1;
                values[i] = (name, pear);
                if (pear.IsEmpty) continue;
                {
                    var value = pear.Item;
                    var type = TypeAssistantServer.FindByValue(value);
                    if (type != null && type.ZupportsTransform)
                    {
                        object transformed = type.Transform(value, matrix);
                        // Metadata is transformed together with the value. A pear with no metadata
                        // keeps null here because of the null-conditional call.
                        MetaData transformedMetaData = pear.Meta?.Transform(matrix);

                        values[i] = (name, Garden.IPear(transformed, transformedMetaData));
                    }
                }
            }

            return new NTuple(values);
        }
    }
}
