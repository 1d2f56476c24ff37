/*
 * Attaches a display colour to graph edges by looking up a per-edge number in a gradient. Process
 * first requires exactly one metric value per edge. If the gradient asks for automatic limits, it
 * is remapped to the finite range of the metric before colouring. Every edge is rebuilt with its
 * existing metadata in a fresh metadata list, and a colour is added only where a value and a
 * colour exist. Nodes pass through unchanged.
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
    [IoId("00000000-5d8f-4866-aa0a-5d24bf996992")]
    [Author("ObleDor")]
    public sealed class ColourEdges : Component
    {
        public ColourEdges() : base(new Nomen("Colour Edges", "Assign colours to graph edges based on a gradient and an edge metric.", "Mesh", "Graph", 110, Rank.Obscure)) { }
        public ColourEdges(GrasshopperIO.IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGraph("Graph", "Gf", "Graph to colour.");
            inputs.AddNumber("Metric", "Mt", "Per-edge values to use for colouring.", Access.Twig);
            inputs.AddGradient("Gradient", "Gr", "Gradient to apply.").Set(StandardGradients.Matter.WithAutomaticLimits());
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGraph("Graph", "Gf", "Graph with coloured edges.");
        }

        protected override void Process(IDataAccess access)
        {
            // Get inputs.
            access.GetItem(0, out Graph graph);
            access.GetTwig(1, out Twig<double> metric);
            access.GetItem(2, out Gradient gradient);

            // Process.
            if (metric.LeafCount != graph.Edges.Count)
            {
                access.AddError("Invalid Metric", "Metric must contain the same number of values as the graph has edges.");
            }
            else
            {
                if (gradient.Mapping.HasAutomaticBounds) // Set the gradient's domain to the metric bounds.
                {
                    double min = double.PositiveInfinity;
                    double max = double.NegativeInfinity;

                    // Null, NaN and infinite values are skipped, so the limits come only from
                    // finite entries.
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

                    // Example: values 3, 3 and null give min = max = 3, so the gradient collapses
                    // to its colour at the start of its intrinsic domain. With no finite value at
                    // all, min stays +∞ and max −∞, neither branch runs, and the gradient keeps
                    // its own mapping.
                    if (min == max) // Flatline.
                    {
                        gradient = Gradient.FromSolidColour(gradient.ColourAt(gradient.IntrinsicDomain.Item1));
                        access.AddWarning("Singular Metric", "Gradient cannot be mapped into a zero-length domain.");
                    }
                    else if (min < max)
                    {
                        // Values 2, 5 and 8 would remap the automatic limits to 2 and 8.
                        gradient = gradient.RemapAutomatic(min, max);
                    }
                }

                Edge[] edges = new Edge[graph.Edges.Count];

                MetaDataList metaDataList = new MetaDataList();
                Colour colour = default;

                for (int i = 0; i < edges.Length; i++)
                {
                    Edge edge = graph.Edges[i];
                    MetaData meta = graph.Edges.Attributes(edge.Attributes);

                    // An edge with a null metric, or for which the gradient reports no colour,
                    // keeps its metadata without a colour entry.
                    if (metric.NullAt(i) || !gradient.ColourAt(metric.ItemAt(i), out colour))
                    {
                        // Metadata is re-added even when unchanged, because the new Edges object
                        // is built from this list alone.
                        edge = new Edge(edge.A, edge.B, edge.Bidirectional, metaDataList.Add(meta));
                    }
                    else
                    {
                        // The colour is stored under the standard display-colour name, on top of
                        // whatever metadata the edge already had.
                        meta += (StandardNames.Display.Colour, colour);
                        edge = new Edge(edge.A, edge.B, edge.Bidirectional, metaDataList.Add(meta));
                    }

                    edges[i] = edge;
                }

                graph = new Graph(graph.Nodes, new Edges(edges, metaDataList.ToArray()));
            }

            // Set outputs.
            access.SetItem(0, graph);
        }
    }
}
