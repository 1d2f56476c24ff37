/*
 * Grasshopper component that splits one graph into two by testing each node against a planar
 * region. Each node location is moved to its closest point on the region plane and classified with
 * Region.Contains. Nodes inside the region or on an outer or inner boundary go to the interior
 * output, and all others go to the exterior. Both outputs come from RemoveNodes on the same input
 * graph with opposite masks, so each node lands in exactly one of them.
 */
using System;
using System.Linq;

using Rhino;
using Rhino.Geometry;

using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.UI;
using Grasshopper2.Types;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Parameters;
using Grasshopper2.Components;

using Grasshopper2.Types.Graphs;
using Grasshopper2.Types.Shapes;

namespace VectorComponents.Graphs
{
    /// <summary>
    /// Graph split with region
    /// </summary>
    [IoId("00000000-eba4-44a6-986e-5c685b568a21")]
    [Author("ExampleAuthor")]
    public sealed class SplitGraphWithRegion : Component
    {
        public SplitGraphWithRegion()
          : base(
              new Nomen(
                  "Split Graph Region",
                "Split a graph into two by distributing the nodes based on region inclusion.",
                "Mesh", "Graph"
                )
            )
        { }

        public SplitGraphWithRegion(IReader reader)
            : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGraph("Graph", "Gf", "Graph to split.", Access.Item);
            inputs.AddRegion("Region", "Rg", "Splitting region. All graph nodes will be projected onto the region plane.", Access.Item);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGraph("Interior", "In", "Graph containing all nodes that fall within the region boundaries.");
            outputs.AddGraph("Exterior", "Ex", "Graph containing all nodes that fall outside the region boundaries.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Graph inputGraph);
            access.GetItem(1, out Region region);
            // removeIn marks the nodes to drop from the interior output, which are the exterior
            // nodes, and removeEx does the reverse; each node sets exactly one flag.
            var removeIn = new bool[inputGraph.Nodes.Count];
            var removeEx = new bool[inputGraph.Nodes.Count];
            for (int i = 0; i < inputGraph.Nodes.Count; i++)
            {
                Point3d pt = new Point3d();
                // Projecting first makes the test ignore how far a node lies above or below the
                // region plane.
                pt = region.Plane.ClosestPoint(inputGraph.Nodes[i].Location);
                var isContains = region.Contains(pt);
                // Boundary points count as interior. Any other relation, with points first
                // projected onto the region plane, goes to the exterior.
                if (isContains == RegionRelation.Inside | isContains == RegionRelation.OnOuter | isContains == RegionRelation.OnInner)
                {
                    removeEx[i] = true;
                }
                else
                {
                    removeIn[i] = true;
                }
            }
            // The output order matches AddOutputs: index 0 is Interior and index 1 is Exterior.
            access.SetItem(0, inputGraph.RemoveNodes(removeIn));
            access.SetItem(1, inputGraph.RemoveNodes(removeEx));
        }
    }
}
