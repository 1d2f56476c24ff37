/*
 * Attaches a display colour to graph nodes from a per-node number and a gradient. It mirrors the
 * edge version: the metric must have one value per node, and automatic gradient limits are fitted
 * to the finite metric range. Every node is then rebuilt with its existing metadata in a new list,
 * adding a colour only where one is found. Edges pass through untouched.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Graphs;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.UI;

namespace VectorComponents.Graphs
{
    [IoId("00000000-02ad-4b86-874a-8f13af69f294")]
    [Author("ObleDor")]
    public sealed class ColourNodes : Component
    {
        public ColourNodes() : base(new Nomen("Colour Nodes", "Assign colours to graph nodes based on a gradient and a node metric.", "Mesh", "Graph", 110, Rank.Obscure)) { }
        public ColourNodes(GrasshopperIO.IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGraph("Graph", "Gf", "Graph to colour.");
            inputs.AddNumber("Metric", "Mt", "Per-node values to use for colouring.", Access.Twig);
            inputs.AddGradient("Gradient", "Gr", "Gradient to apply.").Set(StandardGradients.Matter.WithAutomaticLimits());
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGraph("Graph", "Gf", "Graph with coloured nodes.");
        }

        protected override void Process(IDataAccess access)
        {
            // Get inputs.
            access.GetItem(0, out Graph graph);
            access.GetTwig(1, out Twig<double> metric);
            access.GetItem(2, out Gradient gradient);

            // Process.
            if (metric.LeafCount != graph.Nodes.Count)
            {
                access.AddError("Invalid Metric", "Metric must contain the same number of values as the graph has nodes.");
            }
            else
            {
                if (gradient.Mapping.HasAutomaticBounds) // Set the gradient's domain to the metric bounds.
                {
                    double min = double.PositiveInfinity;
                    double max = double.NegativeInfinity;

                    // Only non-null, finite entries widen the limits.
                    for (int i = 0; i < metric.LeafCount; i++)
                    {
                        if (!metric.NullAt(i))
                        {
                            double value = metric.ItemAt(i);

                            if (!double.IsNaN(value) && !double.IsInfinity(value))
                            {
                                min = Math.Min(min, value);
                                max = Math.Max(max, value);
                            }
                        }
                    }

                    // Equal limits, as with a single distinct value, give a solid colour and a
                    // warning. If no finite value exists, min stays +∞ and max −∞, so neither
                    // branch changes the gradient.
                    if (min == max) // Flatline.
                    {
                        gradient = Gradient.FromSolidColour(gradient.ColourAt(gradient.IntrinsicDomain.Item1));
                        access.AddWarning("Singular Metric", "Gradient cannot be mapped into a zero-length domain.");
                    }
                    else if (min < max)
                    {
                        gradient = gradient.RemapAutomatic(min, max);
                    }
                }

                Node[] nodes = new Node[graph.Nodes.Count];

                MetaDataList metaDataList = new MetaDataList();
                Colour colour = default;

                for (int i = 0; i < nodes.Length; i++)
                {
                    Node node = graph.Nodes[i];
                    MetaData meta = graph.Nodes.Attributes(node.Attributes);

                    // Nodes with a null metric, or where the gradient gives no colour, keep their
                    // metadata as it was.
                    if (metric.NullAt(i) || !gradient.ColourAt(metric.ItemAt(i), out colour))
                    {
                        // The metadata is still copied, because the new Nodes object takes its
                        // attribute array only from this list.
                        node = new Node(node.Location, metaDataList.Add(meta));
                    }
                    else
                    {
                        meta += (StandardNames.Display.Colour, colour);
                        node = new Node(node.Location, metaDataList.Add(meta));
                    }

                    nodes[i] = node;
                }

                // Only the nodes are replaced; the original Edges object is reused.
                graph = new Graph(new Nodes(nodes, metaDataList.ToArray()), graph.Edges);
            }

            // Set outputs.
            access.SetItem(0, graph);
        }
    }
}
