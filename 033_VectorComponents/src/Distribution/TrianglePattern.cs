/*
 * Tiles a region by translating one given triangle by whole multiples of its AB and AC edge
 * vectors, and fills the gaps between copies with inverted triangles. The three integer inputs set
 * how far the region reaches. The v loop runs from -AB to BC+CA, and the u loop from -CA to BC-v,
 * so each successive row is one cell shorter. Each copy contributes its A corner as a node. The
 * last copy in a row also adds its B corner, and the very top copy adds C, so every lattice point
 * appears once. Points, upright cells and inverted cells are all flat twigs tagged with x and y.
 */
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace VectorComponents.Distribution
{
    [IoId("00000000-3e25-4ca9-b8c0-518a4a155a86")]
    [Author("ObleDor")]
    public sealed class TrianglePattern : Component
    {
        public TrianglePattern()
          : base(new Nomen("Triangle Pattern", "Generate a two-dimensional grid by repeating a triangular cell.", "Vector", "Spread", 5))
        { }

        public TrianglePattern(IReader reader)
            : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddTriangle("Base", "Bs", "Triangular base cell.").Set(new Triangle(Point3d.Origin, new Point3d(2, 0, 0), new Point3d(1, 2, 0)));
            inputs.AddInteger("Direction AB", "AB", "Number of repeats departing from the AB edge.", new UiInteger(0, 0, 100));
            inputs.AddInteger("Direction BC", "BC", "Number of repeats departing from the BC edge.", new UiInteger(2, 0, 100));
            inputs.AddInteger("Direction CA", "CA", "Number of repeats departing from the CA edge.", new UiInteger(3, 0, 100));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddPoint("Points", "Pt", "Points on the grid.", Access.Twig).Display = Grasshopper2.Doc.ObjectDisplay.Visible;
            outputs.AddTriangle("Upright Cells", "Ca", "Repeating grid cells.", Access.Twig);
            outputs.AddTriangle("Inverted Cells", "Cb", "Inverted triangle cells.", Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Triangle tri);
            access.GetItem(1, out int abu);
            access.GetItem(2, out int bcv);
            access.GetItem(3, out int cau);

            var cells = new List<Pear<Triangle>>();
            var inverted = new List<Pear<Triangle>>();
            var nodes = new List<Pear<Point3d>>();

            // Offsets between copies are whole multiples of these two edges, so copies share
            // corners exactly.
            var baseAB = tri.B - tri.A;
            var baseAC = tri.C - tri.A;

            // With the defaults AB 0, BC 2 and CA 3, v runs from 0 to 5. The rows then hold 6, 5,
            // 4, 3, 2 and 1 cells, for 21 upright cells and 28 points. If BC+CA is less than -AB,
            // nothing is generated and all three outputs are empty.
            for (int v = -abu; v <= (bcv + cau); v++)
            {
                // The upper bound shrinks as v grows, which makes the overall region triangular.
                for (int u = -cau; u <= (bcv - v); u++)
                {
                    var vecU = u * baseAB;
                    var vecV = v * baseAC;

                    var shifted = tri.Transform(Transform.Translation(vecU + vecV));

                    cells.Add(Garden.Pear(shifted, MetaData.Empty.Add("x", u).Add("y", v)));
                    nodes.Add(Garden.Pear(shifted.A, MetaData.Empty.Add("x", u).Add("y", v)));

                    // On the last cell of a row no copy follows, so its B corner is added as the
                    // next node. It gets no inverted cell because there is nothing to its right to
                    // bridge to.
                    if (u == (bcv - v))
                    {
                        nodes.Add(Garden.Pear(shifted.B, MetaData.Empty.Add("x", u + 1).Add("y", v)));

                        // Only the single cell in the top row adds its C corner, which closes the
                        // region's apex. With all inputs 0, the one cell gives A, B and C and no
                        // inverted cells.
                        if (v == (bcv + cau))
                        {
                            nodes.Add(Garden.Pear(shifted.C, MetaData.Empty.Add("x", u).Add("y", v + 1)));
                        }
                    }
                    else
                    {
                        // B is the next copy's A, C is the A of the copy above, and C+AB is that
                        // copy's B, so this triangle fills the gap between three neighbouring
                        // copies.
                        var t0 = new Triangle(shifted.B, shifted.C, shifted.C + baseAB);

                        inverted.Add(Garden.Pear(t0, MetaData.Empty.Add("x", u).Add("y", v)));
                    }
                }
            }

            access.SetTwig(0, Garden.TwigFromPears(nodes));
            access.SetTwig(1, Garden.TwigFromPears(cells));
            access.SetTwig(2, Garden.TwigFromPears(inverted));
        }
    }
}
