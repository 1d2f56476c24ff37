/*
 * Returns the six faces of a box as rectangles on separate pins, grouped by axis and described as
 * Left, Right, Front, Back, Bottom and Top. AddOutputs fixes the pin order x-, x+, y-, y+, z-, z+.
 * For each index, Process places a plane at a box corner, spans it with two of the box's axes, and
 * sizes the rectangle from the lengths of the matching intervals. Only visible pins are filled.
 */
using Eto.Drawing;
using Grasshopper2.Components;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace SurfaceComponents.Analysis
{
    // ─────────────────────────────────────────────────────────────
    // BoxFaces: Extract the six faces of a box as rectangular boundary curves.
    //           The outputs are named by Rhino object directional conventions.
    // ─────────────────────────────────────────────────────────────
    [GrasshopperIO.IoId("00000000-85c7-4a82-a926-0e1f817987fd")]
    [Grasshopper2.Author("ObleDor")]
    public sealed class BoxFaces : ModularComponent
    {
        public BoxFaces() : base(new Nomen("Box Faces",
                                           "Extract the six faces of a box as rectangular boundary curves.",
                                           "Surface", "Analysis", 2, Rank.Obscure))
        { }

        public BoxFaces(GrasshopperIO.IReader reader) : base(reader)
        { }

        // ---- modular inputs -------------------------------------------------------
        protected override void AddInputs(ModularInputAdder inputs)
        {
            var box = inputs.RegularAdder.AddBox("Box", "Bx", "Box for face extraction.");
            // Default box on the negative-x side: x −2..−1, y −1..1, z 0..1, which gives x faces
            // of 2×1, y faces of 1×1 and z faces of 1×2.
            box.Set(new Box(Plane.WorldXY, new Interval(-2, -1), new Interval(-1, 1), new Interval(0, 1)));
        }

        // ---- modular outputs ------------------------------------------------------
        protected override void AddOutputs(ModularOutputAdder outputs)
        {
            var faces = new[] { "x-", "x+", "y-", "y+", "z-", "z+" };
            // Names are matched to the codes by index, so x- is Left and z+ is Top; the codes,
            // names and colours must keep the same length and order.
            var names = new[] { "Left", "Right", "Front", "Back", "Bottom", "Top" };
            var colors = new[] { OpenColor.Red9, OpenColor.Red7, OpenColor.Green9, OpenColor.Green7, OpenColor.Blue9, OpenColor.Blue7 };

            for (int i = 0; i < faces.Length; i++)
            {
                string n = faces[i];

                outputs.AddRectangle(
                    name: $"Face ({n})",                 // display label
                    code: n,                         // short label
                    info: $"{names[i]} face of the box.",
                    category: char.ToUpper(n[0]).ToString(), // section per axis (X / Y / Z)
                    colour: colors[i],                    // pin colour
                    access: Grasshopper2.Parameters.Access.Item);
            }
        }

        // ---- solve instance -------------------------------------------------------
        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Box box);

            // Corner 0 is the (min x, min y, min z) corner in box coordinates, and 1, 3 and 4 are
            // its neighbours along x, y and z. That is why every low face starts at 0 and each
            // high face starts at the neighbour across its axis.
            Point3d[] c = box.GetCorners();                  // 0..7
            Plane pl = box.Plane;                            // local frame: X,Y,Z etc.

            // Emit each face rectangle if its pin is visible.
            if (ModularOutputs.IsVisible(0))
                access.SetItem(0, new Rectangle3d(new Plane(c[0], pl.YAxis, pl.ZAxis), box.Y.Length, box.Z.Length)); // x–

            // The x+ face uses the same axes as x-, shifted to corner 1, so both x faces share one
            // orientation; with the default box it is a 2×1 rectangle anchored at (−1, −1, 0).
            if (ModularOutputs.IsVisible(1))
                access.SetItem(1, new Rectangle3d(new Plane(c[1], pl.YAxis, pl.ZAxis), box.Y.Length, box.Z.Length)); // x+

            if (ModularOutputs.IsVisible(2))
                access.SetItem(2, new Rectangle3d(new Plane(c[0], pl.XAxis, pl.ZAxis), box.X.Length, box.Z.Length)); // y–

            if (ModularOutputs.IsVisible(3))
                access.SetItem(3, new Rectangle3d(new Plane(c[3], pl.XAxis, pl.ZAxis), box.X.Length, box.Z.Length)); // y+

            // The z faces take the box plane's own X and Y axes, so their frames match the box
            // orientation; the top face is lifted to corner 4.
            if (ModularOutputs.IsVisible(4))
                access.SetItem(4, new Rectangle3d(new Plane(c[0], pl.XAxis, pl.YAxis), box.X.Length, box.Y.Length)); // z–

            if (ModularOutputs.IsVisible(5))
                access.SetItem(5, new Rectangle3d(new Plane(c[4], pl.XAxis, pl.YAxis), box.X.Length, box.Y.Length)); // z+
        }
    }
}
