/*
 * Builds a grid of alternating upright and inverted triangles on a plane and outputs their
 * vertices and outlines. Process reads the plane, integer ranges for columns and rows, and an edge
 * size. It calls the static Create, which walks every column and row index and asks the per-cell
 * Create for one triangle. Cells are tagged with U and V metadata. Vertices are added once each,
 * using a rounded coordinate key, and carry U in half-edge steps and V as the row line. The
 * inherited Structure then decides whether outputs 0 and 1 are written as flat twigs or as trees
 * grouped by V (rows) or U (columns).
 */
using System;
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
    [IoId("00000000-3362-426b-aae3-4634131b77d6")]
    [Author("ObleDor")]
    public sealed class TriangleGrid : StructuredGridComponent
    {
        public TriangleGrid()
          : base(new Nomen("Triangle Grid", "Generate a two-dimensional grid consisting of regular triangles.", "Vector", "Spread"))
        { }

        public TriangleGrid(IReader reader)
            : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddPlane("Plane", "Pl", "Grid origin and orientation plane.").Set(Plane.WorldXY);
            // With the default X range of -3 to 3, columns -3 through 3 are generated, seven
            // triangles per row. The Y range of 0 to 4 gives five rows.
            inputs.AddInterval("X Count", "Nx", "Integral number of cells in the grid X direction.").Set(new Interval(-3, 3));
            inputs.AddInterval("Y Count", "Ny", "Integral number of cells in the grid Y direction.").Set(new Interval(0, 4));
            inputs.AddNumber("Size", "Sz", "Size of triangle edges.").Set(1.0);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddPoint("Points", "Pt", "Points on the grid. Point structuring (flat, rows, or columns) can be modified from the component menu.", Access.Twig).Display = Grasshopper2.Doc.ObjectDisplay.Visible;
            outputs.AddTriangle("Cells", "Cl", "Grid cell outlines. Cell structuring (flat, rows, or columns) can be modified from the component menu.", Access.Twig);
        }

        /// <summary>
        /// Both points and cells follow the structure setting.
        /// </summary>
        protected override IEnumerable<int> StructureOutputIndices
        {
            get
            {
                yield return 0;
                yield return 1;
            }
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Plane plane);
            access.GetItem(1, out Interval x);
            access.GetItem(2, out Interval y);
            // This value is passed on as the triangle edge length.
            access.GetItem(3, out double radius);

            Create(plane, radius, x, y, out var nodes, out var cells);

            switch (Structure)
            {
                case GridStructure.Flat:
                    access.SetTwig(0, Garden.TwigFromPears(nodes));
                    access.SetTwig(1, Garden.TwigFromPears(cells));
                    break;

                case GridStructure.Rows:
                    // Rows uses each pear's V value and Columns its U value, and each resulting
                    // twig becomes one branch of the tree.
                    var rNodes = Garden.TreeFromTwigs(nodes.GraftIntegersInMetaData("V"));
                    var rcells = Garden.TreeFromTwigs(cells.GraftIntegersInMetaData("V"));

                    // The iteration index is added as a path prefix, so trees from different
                    // Process iterations stay on separate paths.
                    access.SetTree(0, rNodes.WithPathPrefix(access.Index));
                    access.SetTree(1, rcells.WithPathPrefix(access.Index));
                    break;

                case GridStructure.Columns:
                    var cNodes = Garden.TreeFromTwigs(nodes.GraftIntegersInMetaData("U"));
                    var ccells = Garden.TreeFromTwigs(cells.GraftIntegersInMetaData("U"));

                    access.SetTree(0, cNodes.WithPathPrefix(access.Index));
                    access.SetTree(1, ccells.WithPathPrefix(access.Index));
                    break;
            }
        }

        internal static void Create(Plane plane, double radius, Interval x, Interval y, out List<Pear<Point3d>> nodes, out List<Pear<Triangle>> cells)
        {
            // Rounding to six decimals before floor or ceiling stops floating noise from adding a
            // cell. For example, 3.0000000001 rounds to 3 and gives a last column of 3, not 4.
            int c0u = (int)Math.Floor(Math.Round(x.Min, 6));
            int c1u = (int)Math.Ceiling(Math.Round(x.Max, 6));
            int c0v = (int)Math.Floor(Math.Round(y.Min, 6));
            int c1v = (int)Math.Ceiling(Math.Round(y.Max, 6));

            nodes = new List<Pear<Point3d>>();
            cells = new List<Pear<Triangle>>();

            var nodeSet = new HashSet<string>();
            // The key uses coordinates rounded to eight decimals. Adding 0.0 turns -0 into +0, so
            // the same point near zero always gives the same text. HashSet.Add returns false for a
            // key already seen, so shared corners are kept only the first time, with that cell's
            // metadata.
            bool IsUnique(Point3d point) => nodeSet.Add($"{Math.Round(point.X, 8) + 0.0:0.00000000},{Math.Round(point.Y, 8) + 0.0:0.00000000},{Math.Round(point.Z, 8) + 0.0:0.00000000}");

            // Both loops include their upper bound, so a range of 0 to 4 gives rows 0, 1, 2, 3 and
            // 4.
            for (int u = c0u; u <= c1u; u++)
            {
                for (int v = c0v; v <= c1v; v++)
                {
                    var meta = MetaData.Empty.Add("U", u).Add("V", v);

                    var (triangle, upright) = Create(plane, radius, u, v);
                    {
                        cells.Add(Garden.Pear(triangle, meta));
                        // Node U is counted in half-edge steps and V in row lines. With edge 1,
                        // the upright cell at column 0, row 0 gives A (0,0) as U0 V0, B (1,0) as
                        // U2 V0 and C (0.5, height) as U1 V1. The inverted cell at column 1 has
                        // its A at that same C, so that A is skipped as a duplicate.
                        if (upright)
                        {
                            if (IsUnique(triangle.A)) { nodes.Add(Garden.Pear(triangle.A, MetaData.Empty.Add("U", u + 0).Add("V", v + 0))); }
                            if (IsUnique(triangle.B)) { nodes.Add(Garden.Pear(triangle.B, MetaData.Empty.Add("U", u + 2).Add("V", v + 0))); }
                            if (IsUnique(triangle.C)) { nodes.Add(Garden.Pear(triangle.C, MetaData.Empty.Add("U", u + 1).Add("V", v + 1))); }
                        }
                        else
                        {
                            if (IsUnique(triangle.A)) { nodes.Add(Garden.Pear(triangle.A, MetaData.Empty.Add("U", u + 0).Add("V", v + 1))); }
                            if (IsUnique(triangle.B)) { nodes.Add(Garden.Pear(triangle.B, MetaData.Empty.Add("U", u + 2).Add("V", v + 1))); }
                            if (IsUnique(triangle.C)) { nodes.Add(Garden.Pear(triangle.C, MetaData.Empty.Add("U", u + 1).Add("V", v + 0))); }
                        }
                    }
                }
            }
        }

        internal static (Triangle triangle, bool upright) Create(Plane plane, double edge, int column, int row)
        {
            // a0 and a1 are the heights of the row's lower and upper edges, so each row spans a
            // strip of one triangle height.
            double a0 = (row + 0) * 0.8660254037844386 * edge;
            double a1 = (row + 1) * 0.8660254037844386 * edge;
            // Columns advance by half an edge while each triangle is a full edge wide, so
            // neighbouring upright and inverted triangles interlock with no gaps.
            double b0 = (column + 0) * 0.5 * edge;
            double b1 = b0 + edge;

            // Math.Abs is needed because -1 % 2 is -1 in C#. An odd negative row would otherwise
            // not count as offset. Negative odd columns also give a nonzero remainder, so they
            // alternate the same way.
            var offset = Math.Abs(row) % 2 == 1;
            // Column parity XOR row parity picks the orientation. Column 0 row 0 is upright,
            // column 1 row 0 is inverted and column 0 row 1 is inverted, so every row starts
            // opposite to the row below it.
            if ((column % 2 == 0) ^ offset)
            {
                var pointA = plane.PointAt(b0, a0);
                var pointB = plane.PointAt(b1, a0);
                var pointC = plane.PointAt((0.5 * b0) + (0.5 * b1), a1);

                return (new Triangle(pointA, pointB, pointC), true);
            }
            else
            {
                // For an inverted triangle the two base corners sit on the upper line and the apex
                // on the lower line. The A, B, C order stays left, right, apex.
                var pointA = plane.PointAt(b0, a1);
                var pointB = plane.PointAt(b1, a1);
                var pointC = plane.PointAt((0.5 * b0) + (0.5 * b1), a0);

                return (new Triangle(pointA, pointB, pointC), false);
            }
        }
    }
}
