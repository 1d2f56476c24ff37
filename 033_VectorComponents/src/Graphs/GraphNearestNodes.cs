/*
 * Returns up to a requested number of graph nodes nearest to a point, optionally limited to a band
 * of distances. Every node's distance to the point is computed. Nodes whose distance falls inside
 * the radius interval are offered to a MinimumSearchMultiple sized to the group count. The kept
 * results are written to two parallel twigs, node indices and distances, with each entry carrying
 * its node's metadata.
 */
using System.Linq;

using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data.Meta;
using Grasshopper2.Data;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Graphs;
using Grasshopper2.Types;
using Grasshopper2.UI;

using Rhino.Geometry;

namespace VectorComponents.Graphs
{
    [IoId(GUID)]
    [Author("ObleDor")]
    public sealed class GraphNearestNodes : Component
    {
        private const string GUID = "00000000-e46f-4189-8d4d-69ff34478fb5";
        public GraphNearestNodes() : base(new Nomen("Graph Nearest Nodes", "Retrieve nodes from a graph by distance.", "Mesh", "Graph", 100, Rank.Normal, null)) { }
        public GraphNearestNodes(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGraph("Graph", "Gf", "Graph to examine.", Access.Item, Requirement.MustExist);
            inputs.AddPoint("Point", "Pt", "Point for nearest node search.", Access.Item, Requirement.MustExist).Set(Point3d.Origin);
            inputs.AddInteger("Group", "Gr", "Number of nearest points to include in the results.", new UiInteger(1, 1, 100), Access.Item, Requirement.MustExist);

            inputs.AddInterval("Radius", "Rd", "Optional search radius limits around point.", Access.Item, Requirement.MayBeMissing);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddInteger("Nodes", "Ns", "Indices of nearest nodes.", Access.Twig);
            outputs.AddNumber("Distances", "Ds", "Distances from the point to each nearest node.", Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            // inputs
            access.GetItem(0, out Graph graph);
            access.GetItem(1, out Point3d p);
            access.GetItem(2, out int group);
            // With no radius supplied, an interval from negative to positive infinity lets every
            // distance through.
            if (!access.GetItem(3, out Interval r))
                r = new Interval(double.NegativeInfinity, double.PositiveInfinity);

            // Sized to the group count, so at most that many candidates are kept.
            var search = new MinimumSearchMultiple<int>(group);
            for (var i = 0; i < graph.Nodes.Count; i++)
            {
                var n = graph.Nodes[i].Location;
                var d = n.DistanceTo(p);

                // Both ends are inclusive. With a radius of 2 to 5, distances of 2 and 5 are kept
                // and 5.01 is dropped. If T0 is greater than T1, no distance passes.
                if (d >= r.T0 && d <= r.T1)
                    search.Consider(d, i);
            }

            // outputs
            var pears = new Pear<int>[search.Count];
            var pearsD = new Pear<double>[search.Count];
            for (var i = 0; i < search.Count; i++)
            {
                // Each result pairs a distance with a node index. Writing both arrays at the same
                // i keeps indices and distances aligned.
                var (boundary, inst) = search[i];
                var md = graph.Nodes.Attributes(graph.Nodes[inst].Attributes);
                pears[i] = Garden.Pear(inst, md);
                pearsD[i] = Garden.Pear(boundary, md);
            }

            access.SetTwig(0, Garden.TwigFromPears(pears));
            access.SetTwig(1, Garden.TwigFromPears(pearsD));
        }
    }
}
