/*
 * Builds a graph from the 2D convex hull of a point twig, optionally connecting interior points as
 * well. Hull and interior nodes and edges can each get their own optional meta data. The four meta
 * data inputs sit in a hidden Meta Data group at indices 2 to 5, after Points and Connect
 * Interior. Process reads all six inputs by position and hands them to
 * Graph.CreateFromConvexHull2d, whose meta data arguments come in a different order from the
 * inputs.
 */
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Graphs;
using GrasshopperIO;
using Rhino.Geometry;

namespace VectorComponents.Graphs
{
    [IoId("00000000-df91-4c69-a8ab-a8d486a1d610")]
    [Author("ObleDor")]
    public sealed class GraphFromConvexHull2 : ModularComponent
    {
        public GraphFromConvexHull2()
          : base(new Grasshopper2.UI.Nomen("Graph From 2D Hull",
                                           "Create a node-edge graph from the two-dimensional convex hull of a collection of points.",
                                           "Mesh", "Graph", 10, Grasshopper2.UI.Rank.Normal))
        { }

        public GraphFromConvexHull2(IReader reader) : base(reader)
        { }

        protected override void AddInputs(ModularInputAdder inputs)
        {
            // The default points come from a Fibonacci pattern over the unit disc with 100
            // requested samples, placed in the XY plane at z = 0.
            Grasshopper2.Maths.PseudoRandom.FibonacciUnitDisc(100, out double[] ax, out double[] ay);

            Point3d[] points = new Point3d[ax.Length];

            // The loop follows the length of the returned arrays rather than the requested count.
            for (int i = 0; i < ax.Length; i++)
            {
                points[i] = new Point3d(ax[i], ay[i], 0);
            }

            _ = inputs.RegularAdder.AddPoint("Points", "Pt", "Points for graph.", Access.Twig).Set(points);
            // Interior connection is switched on by default.
            _ = inputs.RegularAdder.AddBoolean("Connect Interior", "Cn", "If true, points on the interior of the hull are connected as well.", Access.Item).Set(true);

            inputs.AddHiddenMetaData("Hull Nodes", "Hn", "Optional meta data to assign to nodes on the hull.",
                                     "Meta Data", OpenColor.Violet4, Access.Item, Requirement.MayBeMissing);

            inputs.AddHiddenMetaData("Hull Edges", "He", "Optional meta data to assign to edges along the hull.",
                                     "Meta Data", OpenColor.Violet5, Access.Item, Requirement.MayBeMissing);

            inputs.AddHiddenMetaData("Interior Nodes", "In", "Optional meta data to assign to nodes inside the hull.",
                                     "Meta Data", OpenColor.Grape4, Access.Item, Requirement.MayBeMissing);

            inputs.AddHiddenMetaData("Interior Edges", "Ie", "Optional meta data to assign to edges inside the hull.",
                                     "Meta Data", OpenColor.Grape5, Access.Item, Requirement.MayBeMissing);

            // Explicit icon keys, rather than relying on naming conventions.
            ((IDocumentObject)inputs[2]).CustomValues.Set("__icon", "HullNodes");
            ((IDocumentObject)inputs[3]).CustomValues.Set("__icon", "InteriorNodes");
            ((IDocumentObject)inputs[4]).CustomValues.Set("__icon", "HullEdges");
            ((IDocumentObject)inputs[5]).CustomValues.Set("__icon", "InteriorEdges");
        }

        protected override void AddOutputs(ModularOutputAdder outputs)
        {
            _ = outputs.RegularAdder.AddGraph("Graph", "Gf", "Node-edge graph from convex hull.", Access.Item);
        }

        protected override void Process(IDataAccess access)
        {
            _ = access.GetTwig(0, out Twig<Point3d>? points);
            _ = access.GetItem(1, out bool internalConnect);
            // The inputs are read in the order hull nodes, hull edges, interior nodes, interior
            // edges, and any of them may be null.
            _ = access.GetItem(2, out MetaData? propertiesHullNodes);
            _ = access.GetItem(3, out MetaData? propertiesHullEdges);
            _ = access.GetItem(4, out MetaData? propertiesInternalNodes);
            _ = access.GetItem(5, out MetaData? propertiesInternalEdges);

            // The arguments go nodes before edges: hull nodes, interior nodes, hull edges,
            // interior edges. Matching them by input position would swap hull edges and interior
            // nodes. A newly constructed Plane is passed as the plane argument.
            Graph graph = Graph.CreateFromConvexHull2d(points,
                                                       internalConnect,
                                                       new Plane(),
                                                       propertiesHullNodes,
                                                       propertiesInternalNodes,
                                                       propertiesHullEdges,
                                                       propertiesInternalEdges);

            access.SetItem(0, graph);
        }
    }
}
