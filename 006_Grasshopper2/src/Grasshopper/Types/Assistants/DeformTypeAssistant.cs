/*
 * Lets deformation objects take part in the data system. Sameness, ordering and text all go
 * through the detailed string form. Values are saved as storable objects. A transform does not
 * change a deformation but wraps it with the matrix.
 */
using System;
using Grasshopper.Data;
using Grasshopper.Display;
using Grasshopper.Display.Bodies;
using Grasshopper.Types.Assistant;
using Grasshopper.Types.Shapes;
using GrasshopperIO;
using Prose;
using Rhino.Geometry;

namespace Grasshopper.Types.Assistants
{
    public class DeformTypeAssistant : TypeAssistant<Deform>
    {
        public DeformTypeAssistant() : base("Deform")
        {
        }

        /// <summary>
        /// Identical references match first. A null only matches itself, and otherwise the detailed
        /// strings are compared ordinally.
        /// </summary>
        public override bool Same(Deform a, Deform b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a == null || b == null) return false;
            return string.Equals(a.ToStringDetails(), b.ToStringDetails(), StringComparison.Ordinal);
        }

        /// <summary>
        /// Nulls sort first, then the detailed strings are compared ordinally.
        /// </summary>
        public override int Sort(Deform a, Deform b)
        {
            if (ReferenceEquals(a, b)) return 0;
            if (a == null) return -1;
            if (b == null) return 1;
            return string.CompareOrdinal(a.ToStringDetails(), b.ToStringDetails());
        }

        public override Text Text(Deform instance)
        {
            return Prose.Text.Parse(instance.ToStringDetails(), true);
        }

        /// <summary>
        /// Returns the same reference, so copies share one Deform object.
        /// </summary>
        public override Deform? Copy(Deform instance)
        {
            return instance;
        }

        public override bool Write(IWriter writer, Name location, Deform instance)
        {
            writer.Storable(location, instance);
            return true;
        }

        /// <summary>
        /// A stored item that is not a Deform reads as null and reports false.
        /// </summary>
        public override bool Read(IReader reader, Name location, out Deform instance)
        {
            if (reader.HasItem(location))
            {
                instance = reader.Storable(location) as Deform;
                return instance != null;
            }

            instance = null;
            return false;
        }

        public override bool Test(Deform instance, out string? invalidReason)
        {
            return instance.IsValid(out invalidReason);
        }

        public override string DescribePrimary(Pear<Deform> pear)
        {
            if (pear.IsEmpty)
                return "null deformation";

            return pear.Item.ToString();
        }

        public override string DescribeSecondary(Pear<Deform> pear)
        {
            if (pear.IsEmpty)
                return string.Empty;

            return pear.Item.ToStringDetails();
        }

        /// <summary>
        /// The matrix is paired with the deformation in a new TransformedDeform, and the original
        /// instance is left unchanged.
        /// </summary>
        public override object Transform(Deform instance, Transform matrix)
        {
            return new TransformedDeform(matrix, instance);
        }
    }
}
