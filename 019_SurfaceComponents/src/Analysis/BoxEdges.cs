/*
 * Exposes the twelve edges of a box as separate line outputs, one pin per edge, grouped into X, Y
 * and Z sections. AddOutputs creates the pins in a fixed order, and Process writes each edge to
 * the pin with the same index, taking the two endpoints from the box's corner array, so the two
 * lists must stay in step. Only pins that report themselves visible receive a value.
 */
using System;
using Eto.Drawing;
using Grasshopper2.Components;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Display;
using Rhino.Geometry;

//Load this plug-in as a Grasshopper 2 library.
[assembly: GrasshopperIO.ApiLevel(2)]

// ─────────────────────────────────────────────────────────────
// Namespace holding the Grasshopper 2 components.
// ─────────────────────────────────────────────────────────────
namespace SurfaceComponents.Analysis
{
    // ─────────────────────────────────────────────────────────────
    // BoxEdges: Extract the twelve edges of a box.
    // ─────────────────────────────────────────────────────────────
    [GrasshopperIO.IoId("00000000-280E-4F8E-B9D0-74E39C494A51")]
    [Grasshopper2.Author("ObleDor")]
    public sealed class BoxEdges : ModularComponent
    {
        public BoxEdges() : base(new Nomen("Box Edges",
                                           "Extract the twelve edges of a box.",
                                           "Surface", "Analysis", 2, Rank.Obscure))
        { }

        /// <summary>
        /// Builds the component from a reader, leaving all the work to the base constructor.
        /// </summary>
        public BoxEdges(GrasshopperIO.IReader reader) : base(reader)
        { }

        // ---- modular inputs -------------------------------------------------------
        protected override void AddInputs(ModularInputAdder inputs)
        {
            var box = inputs.RegularAdder.AddBox("Box", "Bx", "Box for edge line extraction.");
            // Default box on the world XY plane spanning x −1..1, y −0.5..0.5 and z 0.5..0.75, so
            // the x edges are 2 long, the y edges 1 and the z edges 0.25.
            box.Set(new Box(Plane.WorldXY, new Interval(-1, 1), new Interval(-.5, .5), new Interval(0.5, 0.75)));
        }

        // ---- modular outputs ------------------------------------------------------
        protected override void AddOutputs(ModularOutputAdder outputs)
        {
            // Each code is the edge's axis followed by the side it lies on along each of the other
            // two axes, in x, y, z order: "x+-" is the X-direction edge at high y and low z, "z-+"
            // the Z-direction edge at low x and high y.
            var names  = new[] { "x--", "x+-", "x-+", "x++",
                                 "y--", "y+-", "y-+", "y++",
                                 "z--", "z+-", "z-+", "z++" };

            // Colours run parallel to the names: each axis has one hue, and its four edges go from
            // the darkest to the lightest shade.
            var colors = new[] {
                OpenColor.Red9, OpenColor.Red7, OpenColor.Red5, OpenColor.Red3,
                OpenColor.Green9, OpenColor.Green7, OpenColor.Green5, OpenColor.Green3,
                OpenColor.Blue9, OpenColor.Blue7, OpenColor.Blue5, OpenColor.Blue3
            };

            for (int i = 0; i < names.Length; i++)
            {
                string n = names[i];
                Color c = colors[i];
                // The upper-cased axis letter is used both in the description and as the category,
                // which folds the pins into X, Y and Z sections.
                char dir = char.ToUpperInvariant(n[0]);

                outputs.AddLine(
                    name: $"Edge ({n})",      // display name
                    code: n,              // short name
                    info: $"Edge in the {dir} direction.",
                    category: dir.ToString(),  // collapsible section per axis
                    colour: c,                 // pin colour
                    access: Grasshopper2.Parameters.Access.Item);
            }
        }

        // ---- evaluation -----------------------------------------------------------
        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Box box);
            // Corner order from Box.GetCorners: 0–3 go round the low-z face starting at (min x,
            // min y), then (max x, min y), (max x, max y) and (min x, max y); 4–7 repeat that
            // order on the high-z face. With the default box, x-- runs from (−1, −0.5, 0.5) to (1,
            // −0.5, 0.5).
            Point3d[] corners = box.GetCorners();

            // Output indices must match the order in AddOutputs, and each line runs from the low
            // end to the high end of its axis, e.g. x+- goes from corner 3 to corner 2.
            if (ModularOutputs.IsVisible(0)) access.SetItem(0, new Line(corners[0], corners[1])); // x--
            if (ModularOutputs.IsVisible(1)) access.SetItem(1, new Line(corners[3], corners[2])); // x+-
            if (ModularOutputs.IsVisible(2)) access.SetItem(2, new Line(corners[4], corners[5])); // x-+
            if (ModularOutputs.IsVisible(3)) access.SetItem(3, new Line(corners[7], corners[6])); // x++

            if (ModularOutputs.IsVisible(4)) access.SetItem(4, new Line(corners[0], corners[3])); // y--
            if (ModularOutputs.IsVisible(5)) access.SetItem(5, new Line(corners[1], corners[2])); // y+-
            if (ModularOutputs.IsVisible(6)) access.SetItem(6, new Line(corners[4], corners[7])); // y-+
            if (ModularOutputs.IsVisible(7)) access.SetItem(7, new Line(corners[5], corners[6])); // y++

            if (ModularOutputs.IsVisible(8)) access.SetItem(8, new Line(corners[0], corners[4])); // z--
            if (ModularOutputs.IsVisible(9)) access.SetItem(9, new Line(corners[1], corners[5])); // z+-
            if (ModularOutputs.IsVisible(10)) access.SetItem(10, new Line(corners[3], corners[7])); // z-+
            if (ModularOutputs.IsVisible(11)) access.SetItem(11, new Line(corners[2], corners[6])); // z++
        }
    }
}
