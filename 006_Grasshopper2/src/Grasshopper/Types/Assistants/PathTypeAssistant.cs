/*
 * Lets Path values act as a Grasshopper data type, mostly by deferring to Path's own equality,
 * comparison, string form, parser and storable serialisation. Reading catches any exception and
 * reports failure instead. For measures, a path is treated as a sequence of indexed numbers: its
 * length is how many there are and its area is their sum.
 */
using System;
using Grasshopper.Data;
using Grasshopper.Data.Meta;
using Grasshopper.Preview;
using Grasshopper.Types.Assistant;
using Grasshopper.UI;
using GrasshopperIO;
using static Prose;

namespace Grasshopper.Types.Assistants
{
    public sealed class PathTypeAssistant : TypeAssistant<Path>
    {
        public PathTypeAssistant() : base("Path")
        {
        }

        public override bool Same(Path a, Path b)
        {
            return a == b;
        }

        public override int Sort(Path a, Path b)
        {
            return a.CompareTo(b);
        }

        public override Text Text(Path instance)
        {
            return Prose.Text.Create(instance);
        }

        public override Path Copy(Path instance)
        {
            return instance;
        }

        public override bool Write(IWriter writer, Name location, Path instance)
        {
            writer.Storable(location, instance);
            return true;
        }

        /// <summary>
        /// Any exception thrown while reading is caught here. The method then sets instance to null
        /// and returns false rather than letting the exception propagate.
        /// </summary>
        public override bool Read(IReader reader, Name location, out Path instance)
        {
            try
            {
                instance = reader.Storable<Path>(location);
                return true;
            }
            catch
            {
                instance = null;
                return false;
            }
        }

        public override string DescribePrimary(Pear<Path> pear)
        {
            return pear.Item.ToString();
        }

        public override string Format(Path instance)
        {
            return instance.ToString();
        }

        /// <summary>
        /// Success means Path.TryParse returned a non-null path. The failure details come straight
        /// from its out parameter.
        /// </summary>
        public override bool Parse(string text, out Path instance, out ParseFailure failure)
        {
            instance = Path.TryParse(text, out failure);
            return instance != null;
        }

        public override bool Length(Path instance, out double length)
        {
            length = instance.Length;
            return true;
        }

        /// <summary>
        /// Sums the path's entries, so a path with entries 0, 2 and 5 has an area of 7, and an
        /// empty path has an area of 0.
        /// </summary>
        public override bool Area(Path instance, out double area)
        {
            area = 0;
            for (int i = 0; i < instance.Length; i++)
                area += instance[i];
            return true;
        }
    }
}
