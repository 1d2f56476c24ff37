/*
 * A component that turns chosen metadata entries of a shape into a text dot label. Process reads
 * the shape pear, the list of meta names and the include-name flag, and joins the matching values
 * one per line. It places the dot at the length midpoint of an open curve, or else at the centre
 * of the shape's bounding box. A shape without metadata, or names that match nothing, yield no dot
 * and no warning. Unknown or non-geometric types raise a warning instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Eto;

using Rhino.Geometry;

using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;


namespace DisplayComponents.Colours
{
    /// <summary>
    /// The DotFromMeta examines shape metadata looking for new meta values it can use as labels.
    /// </summary>
    /// <remarks>
    /// The DotFromMeta examines shape metadata looking for new meta values it can use as labels.
    /// Tags are expressed as a known meta name and its value.
    /// </remarks>
    [IoId("00000000-4890-4BE7-98C9-F16375DC41BE")]
    [Author("ObleDor")]
    public sealed class DotFromMeta : Component
    {
        /// <summary>
        /// Passes the display name, the description and the "Display"/"Visuals" placement to the
        /// base class.
        /// </summary>
        public DotFromMeta()
          : base(new Nomen("Dot From Meta", "Create a text dot out of given shape metadata values.", "Display", "Visuals"))
        { }

        /// <summary>
        /// Constructor used when reading a saved component; it hands the reader straight to the
        /// base class.
        /// </summary>
        public DotFromMeta(IReader reader)
          : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            // Default sample: two radius-5 circles, one centred at the origin and one at
            // (10,10,0), each tagged with a different display colour. Both circles are closed, so
            // the defaults give two dots at those two centres.
            Circle c0 = new Circle(Plane.WorldXY, 5);
            Circle c1 = new Circle(new Plane(new Point3d(10, 10, 0), Vector3d.ZAxis), 5);
            MetaData m0 = MetaData.Empty.Add(StandardNames.Display.Colour, StandardColours.Lava);
            MetaData m1 = MetaData.Empty.Add(StandardNames.Display.Colour, StandardColours.Capri);

            // A pear couples the item with its metadata. Item access means Process runs once per
            // shape.
            inputs.AddGeneric("Shape", "Sh", "Shape with metadata attached.", Access.Item).Set(Garden.Pear(c0, m0), Garden.Pear(c1, m1));
            // Twig access delivers the whole list of names to a single Process call.
            inputs.AddMetaName("Names", "Nm", "Names of meta values to display.", Access.Twig).Set(StandardNames.Display.Colour);
            inputs.AddBoolean("Include Name", "In", "Specifies whether to include the meta name in the text dot.", ("Include", "Draw the name in front of the value."), ("Exclude", "Only draw the value."), Access.Item).Set(false);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddDot("Dot", "Dt", "Text dot showing meta data.");
        }

        protected override void Process(IDataAccess access)
        {
            // Inputs are read by index in declaration order: 0 shape, 1 names, 2 include flag.
            access.GetIPear(0, out IPear shape);

            access.GetTwig<MetaName>(1, out Twig <MetaName> names);

            access.GetItem<bool>(2, out bool incName);


            // Without metadata no output is set and no message is raised.
            if (!shape.HasMeta())
            {
                return;
            }


            // The two arrays are parallel: allNames[i] belongs with allValues[i].
            shape.Meta.GetNamesAndValues(out string[] allNames, out string[] allValues);

            StringBuilder sb = new StringBuilder();

            foreach (MetaName name in names.NonNullItems)
            {
                // Matching uses the name's string form. If the metadata held the name twice, only
                // the first entry would be used; a negative index means no match.
                int index = allNames.FirstIndexOf(name.ToString());


                if (index >= 0)
                {
                    // A line break goes only between entries, so the label has no trailing blank
                    // line. For example, two matched names with incName true give "Name1: value1"
                    // and "Name2: value2" on two lines.
                    if (sb.Length > 0)
                        sb.AppendLine();

                    if( incName )
                        sb.Append($"{allNames[index]}: {allValues[index]}");
                    else
                        sb.Append($"{allValues[index]}");
                }
            }



            // No requested name was present, so no dot is made and no warning is given.
            if (sb.Length == 0)
            {
                return;
            }


            // First, see if we know the curve type already.
            Point3d pt = Point3d.Unset;


            // Every clause in this chain must succeed. Closed curves, or a failed
            // length-to-parameter lookup, leave pt unset and fall through. For an open curve of
            // length 10, the dot sits at the parameter 5 units along it.
            if(Grasshopper2.Types.Assistant.TypeAssistantServer.FindCurveAssistant(shape.Item) is ICurveAssistant curve 
                && !curve.IsClosed(shape.Item) 
                && curve.GetLength(shape.Item) is double length 
                && curve.ParameterAtLength(shape.Item, length/2, out double t))
            {
                pt = curve.EvaluatePosition(shape.Item, t);
            }


            // Fallback for non-curves, closed curves and failed midpoint evaluation.
            if(!pt.IsValid)
            {
                ITypeAssistant type = Grasshopper2.Types.Assistant.TypeAssistantServer.FindByValue(shape.Item);

                if (type is null)
                {
                    access.AddWarning("Unrecognised Type",$"The type '{shape.Type.Format()}' is unknown to Grasshopper and no location for a text dot can be determined.");
                    return;
                }


                // Types that cannot give a bounding box have no location for the dot, so the
                // method warns and stops.
                if (!type.ZupportsBoundingBox)
                {
                    access.AddWarning("Non-geometric Type", $"The type '{shape.Type.Format()}' is not geometric and no location for a text dot can be determined.");
                    return;
                }


                pt = type.BoundingBox(shape.Item).Center;
            }

            // Only a valid point produces a dot; otherwise the output stays empty without a
            // message.
            if (pt.IsValid)
            {
                access.SetItem(0, new TextDot(sb.ToString(), pt));
            }

            return;
        }
    }
}
