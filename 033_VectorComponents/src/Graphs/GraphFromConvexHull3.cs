/*
 * Builds a graph from the 3D convex hull of a point twig, optionally connecting interior points,
 * with optional meta data for hull and interior nodes and edges. Unlike the 2D hull component, it
 * is a plain component whose four meta data inputs are all visible, and its construction call
 * takes no plane. Process reads the six inputs by position and passes them on in nodes-then-edges
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Graphs;
using Grasshopper2.Types.Random;
using GrasshopperIO;
using Rhino.Geometry;

namespace VectorComponents.Graphs
{
    [IoId("00000000-2389-4a2e-9c5c-dd11e8914966")]
    [Author("ObleDor")]
    public sealed class GraphFromConvexHull3 : Component
    {
        public GraphFromConvexHull3()
          : base(new Grasshopper2.UI.Nomen("Graph From 3D Hull",
                                           "Create a node-edge graph from the three-dimensional convex hull of a collection of points.",
                                           "Mesh", "Graph", 10, Grasshopper2.UI.Rank.Normal))
        { }

        public GraphFromConvexHull3(IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            // The default points are 100 random samples in the cube from -2 to +2 on each axis,
            // drawn from an instance of the default random engine.
            System.Random random = RandomEngine.Default.CreateInstance();

            Point3d[] points = new Point3d[100];
            for (int i = 0; i < points.Length; i++)
            {
                points[i] = new Point3d(random.NextDouble(-2, +2), random.NextDouble(-2, +2), random.NextDouble(-2, +2));
            }

            _ = inputs.AddPoint("Points", "Pt", "Points for graph.", Access.Twig).Set(points);
            // Interior connection is switched on by default.
            _ = inputs.AddBoolean("Connect Interior", "Cn", "If true, points on the interior of the hull are connected as well.", Access.Item).Set(true);
            // The meta data inputs occupy indices 2 to 5 in the order hull nodes, hull edges,
            // interior nodes, interior edges, and Process relies on that order.
            _ = inputs.AddMetaData("Hull Nodes", "Hn", "Optional meta data to assign to nodes on the hull.", Access.Item, Requirement.MayBeMissing);
            _ = inputs.AddMetaData("Hull Edges", "He", "Optional meta data to assign to edges along the hull.", Access.Item, Requirement.MayBeMissing);
            _ = inputs.AddMetaData("Interior Nodes", "In", "Optional meta data to assign to nodes inside the hull.", Access.Item, Requirement.MayBeMissing);
            _ = inputs.AddMetaData("Interior Edges", "Ie", "Optional meta data to assign to edges inside the hull.", Access.Item, Requirement.MayBeMissing);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            _ = outputs.AddGraph("Graph", "Gf", "Node-edge graph from convex hull.", Access.Item);
        }

        protected override void Process(IDataAccess access)
        {
            _ = access.GetTwig(0, out Twig<Point3d>? points);
            _ = access.GetItem(1, out bool internalConnect);
            _ = access.GetItem(2, out MetaData? propertiesHullNodes);
            _ = access.GetItem(3, out MetaData? propertiesHullEdges);
            _ = access.GetItem(4, out MetaData? propertiesInternalNodes);
            _ = access.GetItem(5, out MetaData? propertiesInternalEdges);

            // The factory expects hull nodes, interior nodes, hull edges, interior edges, so the
            // second and third meta data values read above swap places here.
            Graph graph = Graph.CreateFromConvexHull3d(points,
                                                       internalConnect,
                                                       propertiesHullNodes,
                                                       propertiesInternalNodes,
                                                       propertiesHullEdges,
                                                       propertiesInternalEdges);

            access.SetItem(0, graph);
        }
    }
}
