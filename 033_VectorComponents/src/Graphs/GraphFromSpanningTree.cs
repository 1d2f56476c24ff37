/*
 * Builds a minimum spanning tree over a set of points and outputs it as one node-edge graph. The
 * point input is read as a whole twig, because the tree needs every point at once.
 * Graph.CreateFromSpanningTree does the work. When nothing is wired in, the input is pre-filled
 * with points on the unit disc, so the component still gives a result.
 */
using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data.Meta;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Graphs;
using Grasshopper2.Types;
using Grasshopper2.UI;

using Rhino.Geometry;

namespace VectorComponents.Graphs
{
    [IoId(GUID)]
    [Author("ObleDor")]
    public sealed class GraphFromSpanningTree : Component
    {
        private const string GUID = "00000000-5388-403e-a27b-94f78ba52bc1";
        public GraphFromSpanningTree() : base(new Nomen("Minimum Spanning Tree", "Create a node-edge graph representing the minimum spanning tree of a collection of points.", "Mesh", "Graph", 10, Rank.Normal, null)) { }
        /// <summary>
        /// Restores a stored component by passing the reader straight to the base class.
        /// </summary>
        public GraphFromSpanningTree(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            // The x and y arrays come back with equal length. The loop below uses x.Length for
            // both arrays and places each pair at z = 0, which yields the planar default points.
            Grasshopper2.Maths.PseudoRandom.FibonacciUnitDisc(100, out double[] x, out double[] y);
            var p = new Point3d[x.Length];
            for (var i = 0; i < x.Length; i++)
            {
                var xi = x[i];
                var yi = y[i];
                p[i] = new Point3d(xi, yi, 0.0);
            }

            // Twig access hands the whole list to Process in one call. MustExist means the
            // component does not run when the point input is empty.
            inputs.AddPoint("Points", "Pt", "Points representing graph nodes to connect.", Access.Twig, Requirement.MustExist).Set(p);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGraph("Graph", "Gf", "Node-edge graph representing the minimum spanning tree.", Access.Item);
        }

        protected override void Process(IDataAccess access)
        {
            // Reads the entire twig at once rather than one item at a time, since spanning-tree
            // construction needs all points together.
            access.GetTwig(0, out Twig<Point3d> points);

            // Each twig of points gives exactly one graph item on the output.
            var graph = Graph.CreateFromSpanningTree(points);
            access.SetItem(0, graph);
        }
    }
}
