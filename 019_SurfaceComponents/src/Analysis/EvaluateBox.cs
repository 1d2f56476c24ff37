/*
 * Evaluates a box at three normalised parameters and reports a frame at that point, the corner the
 * parameters round to, and the box edge nearest the point. Process computes the evaluated point
 * once and reuses it. It serves first as the origin of the plane, then, after the parameters are
 * snapped to 0 or 1, the corner is found, and finally the point is the reference for a distance
 * test over all twelve edges.
 */
using System;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Display;
using Rhino.Geometry;

// ─────────────────────────────────────────────────────────────
// Namespace holding the Grasshopper 2 components.
// ─────────────────────────────────────────────────────────────
namespace SurfaceComponents.Analysis {
    // ─────────────────────────────────────────────────────────────
    // EvaluateBox: Compute a set of box properties at normalised $(x,y,z)$ parameters. To wit, the local plane, the nearest corner and the nearest edge.
    // ─────────────────────────────────────────────────────────────
    [GrasshopperIO.IoId("00000000-3f7b-426e-99db-a76813872b82")]
    [Grasshopper2.Author("ObleDor")]
    public sealed class EvaluateBox : Component {
        public EvaluateBox() : base(new Nomen("Evaluate Box",
                                              "Compute a set of box properties at normalised $(x,y,z)$ parameters. To wit, the local plane, the nearest corner and the nearest edge.",
                                              "Surface", "Analysis", 2, Rank.Obscure)) { }

        public EvaluateBox(GrasshopperIO.IReader reader) : base(reader) { }

        // ---- inputs -------------------------------------------------------
        protected override void AddInputs(InputAdder inputs) {
            var box = inputs.AddBox("Box", "Bx", "Box to evaluate.");
            box.Set(new Box(Plane.WorldXY, new Interval(0, 1), new Interval(0, 1), new Interval(0, 1)));

            // Each parameter is a required single number; 0 and 1 correspond to the two ends of
            // the box's interval on that axis.
            inputs.AddNumber("X Parameter", "Xt", "Normalised parameter in the box X direction.", new UiNumber(3, .5M, 0, 1),
                             Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MustExist);
            inputs.AddNumber("Y Parameter", "Yt", "Normalised parameter in the box Y direction.", new UiNumber(3, .5M, 0, 1),
                             Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MustExist);
            inputs.AddNumber("Z Parameter", "Zt", "Normalised parameter in the box Z direction.", new UiNumber(3, .5M, 0, 1),
                             Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MustExist);
        }

        // ---- outputs ------------------------------------------------------
        protected override void AddOutputs(OutputAdder outputs) {
            outputs.AddPlane("Plane", "Pl", "Plane aligned with box orientation at the given parameters.");
            outputs.AddPoint("Closest Corner", "Cc", "Box corner closest to the point at the given parameters.");
            outputs.AddLine("Closest Edge", "Ce", "Box edge closest to the point at the given parameters.");
        }

        // ---- evaluation ---------------------------------------------------
        protected override void Process(IDataAccess access) {
            access.GetItem(0, out Box box);
            access.GetItem(1, out double xt);
            access.GetItem(2, out double yt);
            access.GetItem(3, out double zt);

            // The plane uses the raw parameters, so it follows any values outside 0..1. It takes
            // its X and Y axes from the box plane, which keeps the box's orientation.
            Point3d pte = box.PointAt(xt, yt, zt);
            access.SetItem(0, new Plane(pte, box.Plane.XAxis, box.Plane.YAxis));

            // Once each value is limited to 0..1, rounding leaves 0 or 1, which selects one of the
            // eight corners. Math.Round sends halves to the even number, so (0.3, 0.8, 0.5)
            // becomes (0, 1, 0).
            xt = Math.Round(xt.Clip(0, 1));
            yt = Math.Round(yt.Clip(0, 1));
            zt = Math.Round(zt.Clip(0, 1));

            Point3d ptm = box.PointAt(xt, yt, zt);
            access.SetItem(1, ptm);

            Point3d[] corners = box.GetCorners();
            double minD = double.MaxValue;
            Line minE = default;

            // Distances are measured from the evaluated point, so the edge nearest to it is
            // returned.
            void Consider(int a, int b) {
                // Consider updates the captured minD and minE. The strict comparison keeps the
                // edge tested first on a tie, so at the centre of the unit box, where all twelve
                // edges lie about 0.707 away, edge 0–1 wins.
                var l = new Line(corners[a], corners[b]);
                double d = l.MinimumDistanceTo(pte);
                if (d < minD) { minD = d; minE = l; }
            }

            // These twelve pairs cover every edge once: the low-z ring 0-1-2-3, the verticals 0-4
            // to 3-7, and then the high-z ring 4-5-6-7.
            Consider(0, 1);
            Consider(1, 2);
            Consider(2, 3);
            Consider(3, 0);
            Consider(0, 4);
            Consider(1, 5);
            Consider(2, 6);
            Consider(3, 7);
            Consider(4, 5);
            Consider(5, 6);
            Consider(6, 7);
            Consider(7, 4);
            access.SetItem(2, minE);
        }
    }
}
