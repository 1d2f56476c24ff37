/*
 * Splits one input graph into its disconnected subgraphs and outputs them as one twig. Process
 * reads the graph item, takes its DisconnectedSubgraphs list and wraps that list in a twig for the
 * only output.
 */
using System.Collections.Generic;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Graphs;
using GrasshopperIO;
using Rhino.Geometry;

namespace VectorComponents.Graphs
{
    [IoId("00000000-8d7b-4f57-b862-0d1de7b6f029")]
    [Author("ObleDor")]
    public sealed class ExplodeGraph : Component
    {
        public ExplodeGraph()
          : base(new Grasshopper2.UI.Nomen("Explode Graph",
                                           "Explode a graph into all disjoint subgraphs.",
                                           "Mesh", "Graph", 200, Grasshopper2.UI.Rank.Normal))
        { }

        public ExplodeGraph(IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            _ = inputs.AddGraph("Graph", "Gf", "Graph to explode.", Access.Item);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            // Twig access lets a single input graph produce a whole list of subgraphs per
            // solution, one leaf per subgraph.
            _ = outputs.AddGraph("Sub Graphs", "Sg", "All disjoint subgraphs making up the input graph.", Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            _ = access.GetItem<Graph>(0, out Graph graph);

            // The twig keeps the order of the DisconnectedSubgraphs list.
            Twig<Graph> twig = Garden.TwigFromList(graph.DisconnectedSubgraphs);

            access.SetTwig(0, twig);
        }
    }
}
