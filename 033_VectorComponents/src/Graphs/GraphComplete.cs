/*
 * Builds a complete graph from a twig of points, connecting every node to every other node, and
 * outputs it as one item. By default the input holds points spaced evenly on a circle.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Graphs;
using GrasshopperIO;
using Rhino.Geometry;

namespace VectorComponents.Graphs
{
    [IoId("00000000-439b-483d-85ae-55aaf36339d1")]
    [Author("ObleDor")]
    public sealed class GraphComplete : Component
    {
        public GraphComplete()
          : base(new Grasshopper2.UI.Nomen("Complete Graph",
                                           "Create a node-edge graph containing all possible connections.",
                                           "Mesh", "Graph", 10, Grasshopper2.UI.Rank.Normal))
        { }

        public GraphComplete(IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            Point3d[] points = new Point3d[11];
            int count = points.Length;
            for (int i = 0; i < count; i++)
            {
                // These are eleven angles spaced 2π/11 apart on a radius-5 circle in the XY plane;
                // for example, i = 0 gives (5, 0, 0).
                double a = Math.PI * 2 * i / count;
                points[i] = new Point3d(5 * Math.Cos(a), 5 * Math.Sin(a), 0);
            }

            _ = inputs.AddPoint("Points", "Pt", "Graph nodes to connect.", Access.Twig).Set(points);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            _ = outputs.AddGraph("Graph", "Gf", "Node-edge graph connecting every node to every other node.", Access.Item);
        }

        protected override void Process(IDataAccess access)
        {
            _ = access.GetTwig(0, out Twig<Point3d>? points);

            // The whole twig becomes one graph, so each twig of points produces a single graph.
            Graph graph = Graph.CreateComplete(points);

            access.SetItem(0, graph);
        }
    }
}
