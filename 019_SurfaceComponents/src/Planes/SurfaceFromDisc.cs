/*
 * Makes a flat disc surface bounded by a circle. It revolves a radius line a full turn about the
 * circle's normal, then optionally rebuilds the surface to a chosen span count and degree. Both
 * span counts are clamped to 1..1000. The degree input is read only when at least one span count
 * differs from 1.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace SurfaceComponents.Planes
{
    [IoId("00000000-90e2-4921-b127-155bd863aaad")]
    [Author("ObleDor")]
    public sealed class SurfaceFromDisc : Component
    {
        public SurfaceFromDisc()
            : base(new Nomen("Surface From Disc", "Create a surface from a bounding circle.", "Surface", "Primitive", 0, (Rank)21))
        {
        }

        public SurfaceFromDisc(IReader reader)
            : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddCircle("Boundary", "Bd", "Bounding circle.").Set(new Circle(Plane.WorldXY, 2.0));
            inputs.AddInteger("R Spans", "Rs", "Number of radial spans.", new UiInteger(1, 1, 60));
            inputs.AddInteger("C Spans", "Cs", "Number of concentric spans.", new UiInteger(1, 1, 50));
            inputs.AddInteger("Degree", "Dg", "Degree of surface.", new UiInteger(3, 1, 11));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddSurface("Surface", "Sf", "Planar surface with circular boundary.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem<Circle>(0, out Circle circle);
            access.GetItem(1, out int rs);
            access.GetItem(2, out int cs);
            access.RectifyDomain(ref rs, (1, 1000), "radial spans");
            access.RectifyDomain(ref cs, (1, 1000), "concentric spans");

            // The radius runs from the centre to the circle's point at parameter 0, and revolving
            // it sweeps out the whole disc.
            Line line = new Line(circle.Center, circle.PointAt(0.0));
            // The axis of revolution starts at the centre and points along the circle's normal.
            Line normal = new Line(circle.Center, circle.Normal);

            Surface result = RevSurface.Create(line, normal);

            // With one span in both directions the revolved surface is output without a rebuild.
            if (rs != 1 || cs != 1)
            {
                access.GetItem(3, out int dg);
                int rd = dg, cd = dg;
                // Rebuilding with n + 1 points allows a degree of at most n, so the degree is
                // capped by the span count and by 11. For example, rs = 2 with degree 3 gives a
                // radial degree of 2.
                access.RectifyDomain(ref rd, (1, Maths.Min(11, rs)), "radial degree");
                access.RectifyDomain(ref cd, (1, Maths.Min(11, cs)), "concentric degree");

                // Point counts are one more than the span counts in each direction.
                result = result.Rebuild(rd, cd, rs + 1, cs + 1);
            }

            access.SetItem(0, result);
        }
    }
}
