/*
 * Builds a road-network graph for one of a fixed set of cities from data embedded in the assembly.
 * Load resolves the enum value to a manifest resource and parses it with MiniGraph.Read. It keeps
 * each parsed result in a static, lock-guarded cache shared by every instance of the component.
 * Process turns the parsed coordinates into nodes scaled by the metre unit factor and optionally
 * lifted by stored heights. It turns each parsed edge into an Edge that may carry a speed
 * attribute.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Diagnostics;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Graphs;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;

namespace VectorComponents.Graphs
{
    [IoId("00000000-05ca-4fae-a943-d387a378412e")]
    [Author("ObleDor")]
    public sealed class CityGraph : Component, IPinCushion
    {
        public CityGraph() : base(new Nomen("Dutch City Graph", "Create the car road network of a few Dutch cities. The data for these are offline.", "Mesh", "Graph", 20, Rank.Obscure)) { }
        public CityGraph(GrasshopperIO.IReader reader) : base(reader) { }

        IEnumerable<Guid> IPinCushion.SupportedPins { get { yield return UnitSystemPin.Id; } }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddEnum("City", "Ci", "Road network to load.", RoadNetworkCity.Amsterdam);
            inputs.AddNumber("Elevation", "El", "Scaling factor for terrain heights above NAP, if the network provides them. Zero results in a flat network.", new UiNumber(2, 1m, 0m, 10m));
            inputs.AddEnum("Speed", "Sp", "Unit of the speed limits stored in the edge 'Speed' attribute.", RoadSpeedUnit.KilometresPerHour);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGraph("Graph", "Gf", "Road network graph.");
        }

        protected override void Process(IDataAccess access)
        {
            // Get inputs.
            access.GetItem(0, out RoadNetworkCity city);
            access.GetItem(1, out double elevation);
            access.GetItem(2, out RoadSpeedUnit speed);

            // s is the scaling factor reported for metres, applied to every node position below.
            access.GetUnitScaling(Rhino.UnitSystem.Meters, out double s);

            MiniGraph net = Load(city);

            // Load returns null for a value outside the enum, for a missing resource, or after a
            // read failure.
            if (net is null)
            {
                access.AddError("Unknown City", $"There is no city network with index {(int)city}.");
                return;
            }

            double[] z = net.Z;

            Node[] nodes = new Node[net.NodeCount];

            // Without height data every node sits at zero elevation, whatever the Elevation input.
            if (z.IsNullOrEmpty())
            {
                for (int i = 0; i < nodes.Length; i++)
                {
                    nodes[i] = new Node(s * new Point3d(net.X[i], net.Y[i], 0.0));
                }
            }
            else
            {
                for (int i = 0; i < nodes.Length; i++)
                {
                    // Heights are multiplied by Elevation before unit scaling, so an Elevation of
                    // 0 also gives a flat network.
                    nodes[i] = new Node(s * new Point3d(net.X[i], net.Y[i], z[i] * elevation));
                }
            }

            MetaDataList metaDatas = new MetaDataList();
            // Speed attributes are written only when a unit other than None is chosen and the
            // network carries speed data.
            bool speeds = speed != RoadSpeedUnit.None && net.Speeds != null;

            Edge[] edges = new Edge[net.EdgeCount];

            for (int i = 0; i < edges.Length; i++)
            {
                MetaData attributes = MetaData.Empty;

                // Speeds of zero or below count as absent, and such an edge gets no Speed entry.
                if (speeds && net.Speeds[i] > 0)
                {
                    // For miles per hour the stored value is divided by 1.609344, so 100 becomes
                    // about 62.14; otherwise it passes through unchanged.
                    attributes = attributes.Add("Speed", speed == RoadSpeedUnit.MilesPerHour ? net.Speeds[i] / 1.609344 : net.Speeds[i]);
                }

                // Edges not marked one-way become bidirectional. Each edge's metadata is added to
                // the shared list, and the value Add returns becomes the edge's attribute
                // reference.
                edges[i] = new Edge(net.A[i], net.B[i], !net.OneWay[i], metaDatas.Add(attributes));
            }

            access.SetItem(0, new Graph(new Nodes(nodes, null), new Edges(edges, metaDatas.ToArray())));
        }

        static MiniGraph Load(RoadNetworkCity area)
        {
            // The lock serializes cache lookups and writes, so concurrent solutions share one load
            // per city.
            lock (Cache)
            {
                if (Cache.TryGetValue(area, out MiniGraph graph)) // Check the cache first.
                {
                    return graph;
                }

                MiniGraph result = null;

                if (Enum.IsDefined(typeof(RoadNetworkCity), area))
                {
                    try
                    {
                        Assembly assembly = typeof(CityGraph).Assembly;

                        // The resource is looked up by the enum member's name plus the .minigraph
                        // extension; with no match, result stays null.
                        if (Folders.TryFindResourceUri(assembly, area + ".minigraph") is string path)
                        {
                            using (Stream stream = assembly.GetManifestResourceStream(path))
                            {
                                result = MiniGraph.Read(stream);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Read failures are logged instead of thrown, leaving result null.
                        Logger.Add(e, $"{nameof(CityGraph)}.{nameof(Load)}({area})");
                    }
                }

                // Null results are cached as well, so a missing or unreadable city is not retried
                // on later calls.
                Cache[area] = result;

                return result;
            }
        }

        static readonly Dictionary<RoadNetworkCity, MiniGraph> Cache = new Dictionary<RoadNetworkCity, MiniGraph>();
    }
}
