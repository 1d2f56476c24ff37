/*
 * Makes a flat surface covering a rectangle and optionally rebuilds it to a chosen number of u and
 * v spans with a given degree. Span counts are clamped to 1..1000, and the degree input is read
 * only when a rebuild is needed. The degree in each direction is capped by that direction's span
 * count.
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
    [IoId("00000000-7efb-4512-8534-a1ae485f4ed2")]
    [Author("ObleDor")]
    public sealed class SurfaceFromRectangle : Component
    {
        public SurfaceFromRectangle()
            : base(new Nomen("Surface From Rectangle", "Create a surface from a bounding rectangle.", "Surface", "Primitive", 0, (Rank)21))
        {
        }

        public SurfaceFromRectangle(IReader reader)
            : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddRectangle("Boundary", "Bd", "Bounding rectangle.").Set(new Rectangle3d(Plane.WorldXY, 2, 2));
            inputs.AddInteger("U Spans", "Us", "Number of span in the u-direction.", new UiInteger(1, 1, 100));
            inputs.AddInteger("V Spans", "Vs", "Number of span in the v-direction.", new UiInteger(1, 1, 100));
            inputs.AddInteger("Degree", "Dg", "Degree of surface.", new UiInteger(3, 1, 11));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddSurface("Surface", "Sf", "Planar surface with rectangular boundary.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem<Rectangle3d>(0, out Rectangle3d rect);
            access.GetItem(1, out int us);
            access.GetItem(2, out int vs);
            access.RectifyDomain(ref us, (1, 1000), "u-spans");
            access.RectifyDomain(ref vs, (1, 1000), "v-spans");

            // Spans the rectangle's X and Y intervals within the rectangle's own plane.
            Surface result = new PlaneSurface(rect.Plane, rect.X, rect.Y);

            // With 1 by 1 spans the plain plane surface is output and the degree input is ignored.
            if (us != 1 || vs != 1)
            {
                access.GetItem(3, out int dg);
                int ud = dg, vd = dg;
                // The cap of min(11, spans) keeps the degree below the point count used below.
                // With us = 1 and vs = 4, for example, the u-degree becomes 1 while the v-degree
                // may stay at 3.
                access.RectifyDomain(ref ud, (1, Maths.Min(11, us)), "u-degree");
                access.RectifyDomain(ref vd, (1, Maths.Min(11, vs)), "v-degree");

                // Point counts are spans + 1 in each direction.
                result = result.Rebuild(ud, vd, us + 1, vs + 1);
            }

            access.SetItem(0, result);
        }
    }
}
