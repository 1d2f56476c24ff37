/*
 * Splits a box into its orientation plane and three extents, each an interval along the matching
 * axis of that plane. Process copies these box fields straight to the four outputs in the order
 * they are declared.
 */
using Grasshopper2.Components;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Display;
using Rhino.Geometry;

// ─────────────────────────────────────────────────────────────
// Namespace holding the Grasshopper 2 components.
// ─────────────────────────────────────────────────────────────
namespace SurfaceComponents.Analysis {
    // ─────────────────────────────────────────────────────────────
    // DissectBox: Dissect a box into its base plane and axis intervals.
    // ─────────────────────────────────────────────────────────────
    [GrasshopperIO.IoId("00000000-9ba4-47d3-b456-17c6881d0795")]
    [Grasshopper2.Author("ObleDor")]
    public sealed class DissectBox : Component {
        public DissectBox() : base(new Nomen("Dissect Box",
                                             "Dissect a box into its base plane and axis intervals.",
                                             "Surface", "Analysis", 2, Rank.Obscure)) { }

        public DissectBox(GrasshopperIO.IReader reader) : base(reader) { }

        // ---- inputs -------------------------------------------------------
        protected override void AddInputs(InputAdder inputs) {
            var box = inputs.AddBox("Box", "Bx", "Box to dissect.");
            // The default is the unit cube on the world XY plane, so the outputs are WorldXY and
            // three 0..1 intervals.
            box.Set(new Box(Plane.WorldXY, new Interval(0, 1), new Interval(0, 1), new Interval(0, 1)));
        }

        // ---- outputs ------------------------------------------------------
        protected override void AddOutputs(OutputAdder outputs) {
            outputs.AddPlane("Plane", "Pl", "Box plane.");
            outputs.AddInterval("X Interval", "Xi", "Interval along the base plane x-axis.");
            outputs.AddInterval("Y Interval", "Yi", "Interval along the base plane y-axis.");
            outputs.AddInterval("Z Interval", "Zi", "Interval along the base plane z-axis.");
        }

        // ---- evaluation ---------------------------------------------------
        protected override void Process(IDataAccess access) {
            access.GetItem(0, out Box box);

            // The intervals are measured in the plane's local coordinates, not in world space: a
            // box whose plane origin is at (10, 0, 0) with X 0..1 still reports 0..1, not 10..11.
            access.SetItem(0, box.Plane);
            access.SetItem(1, box.X);
            access.SetItem(2, box.Y);
            access.SetItem(3, box.Z);
        }
    }
}
