using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Eto.Forms;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Diagnostics;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.Types.Graphs;
using VectorComponents.Graphs.Geodata;

namespace VectorComponents.Graphs
{
    [IoId("00000000-6c1f-4a77-9b0e-3d5f2a8e41c7"), Author("Developer")]
    public sealed class RoadGraph : ModularComponent, IPinCushion
    {
        #region Fields

        /// <summary>
        /// Above this distance in metres between the area's centre and its farthest boundary point,
        /// ResolveArea adds a warning but still proceeds.
        /// </summary>
        const double WarningRadius = 5_000;
        /// <summary>
        /// Above this distance in metres from the centre, ResolveArea refuses the area with an
        /// error.
        /// </summary>
        const double MaxRadius = 15_000;
        /// <summary>
        /// Size in metres of the grid that Box snaps area bounds to, so nearby areas share a cache
        /// key.
        /// </summary>
        const double CacheGrid = 250;

        /// <summary>
        /// Index of the Country input, used by UseCountry to show it and set its value.
        /// </summary>
        const int CountryInput = 1;
        /// <summary>
        /// Lazily loaded by the Names property and kept for the life of the process.
        /// </summary>
        static PlaceNames _names;
        /// <summary>
        /// Largest number of terrain grid steps along either side of the mesh; TerrainMesh raises
        /// its sampling step to stay within it.
        /// </summary>
        const int MaxTerrainCells = 1_000;

        /// <summary>
        /// Output indices for the hidden Centre, Terrain and Licence outputs; these must match the
        /// order in AddOutputs.
        /// </summary>
        const int CentreOutput = 2;
        const int TerrainOutput = 3;
        const int LicenceOutput = 4;

        /// <summary>
        /// Both are created on first use by DiskCache and Settings, in the same local application
        /// data folder.
        /// </summary>
        static GeoCache _diskCache;
        static GeoSettings _settings;

        // Results are kept in small in-memory caches shared between instances of the component, so
        // that changing an option does not read or download the whole area again.
        static readonly Cache<string, (LocationResolver.Failure failure, ResolvedLocation location,
            RoadCountry country)> LocationCache =
            new Cache<string, (LocationResolver.Failure, ResolvedLocation, RoadCountry)>(32);
        /// <summary>
        /// Holds every road category in the box, so changing the Parts input filters the cached
        /// array without reading it again.
        /// </summary>
        static readonly Cache<string, RoadSegment[]> SegmentCache = new Cache<string, RoadSegment[]>(8);
        /// <summary>
        /// Height grids keyed by the same box key as the segments.
        /// </summary>
        static readonly Cache<string, HeightGrid> HeightCache = new Cache<string, HeightGrid>(4);
        /// <summary>
        /// Keyed by file path and last write time, so only the most recently used speed file stays
        /// in memory.
        /// </summary>
        static readonly Cache<string, Dictionary<long, byte>> SpeedCache = new Cache<string, Dictionary<long, byte>>(1);

        /// <summary>
        /// Reports progress through a solve, which may touch both the disk and the internet. Each
        /// stage that will actually happen gets a share of the bar in proportion to its size, so the
        /// bar is smooth and reaching it means the work is finished.
        /// </summary>
        sealed class ProgressPlan
        {
            /// <summary>
            /// Called from the stage callbacks to push whole percentages to the component.
            /// </summary>
            readonly IDataAccess _access;
            readonly List<double> _weights = new List<double>();
            /// <summary>
            /// Last percentage sent; starts at -1 so the first report always goes through, and
            /// repeated equal values are skipped.
            /// </summary>
            int _reported = -1;

            public ProgressPlan(IDataAccess access) { _access = access; }

            /// <summary>
            /// Registers a stage and returns its index for Stage. Every Add has to happen before
            /// any Stage call, because Stage fixes the total at the moment it is called.
            /// </summary>
            public int Add(double weight)
            {
                _weights.Add(weight);
                return _weights.Count - 1;
            }

            /// <summary>
            /// Returns a callback that maps a fraction of one stage onto the whole bar. For
            /// example, with a road stage of weight 1.1 and a speed stage of 3, half of the speed
            /// stage gives (1.1 + 1.5) / 4.1 = 63 percent.
            /// </summary>
            public Action<double> Stage(int index)
            {
                // A stage index of -1 means the stage was skipped because its data was already in
                // memory, so the callee gets no progress callback.
                if (index < 0) return null;
                double total = _weights.Sum();
                double before = _weights.Take(index).Sum();
                double weight = _weights[index];
                return fraction =>
                {
                    // The fraction is clamped to 0..1, so callers that overshoot or report
                    // negative values cannot move the bar outside the stage's own share.
                    int percent = (int)(100 * (before + weight * Math.Max(0, Math.Min(1, fraction))) / total);
                    if (percent != _reported) { _reported = percent; _access.SetProgress(percent); }
                };
            }
        }

        /// <summary>A small thread-safe cache of values, shared between instances of the component.</summary>
        sealed class Cache<TKey, TValue>
        {
            /// <summary>
            /// Oldest entries are removed first; a cache hit does not refresh an entry's place in
            /// the queue.
            /// </summary>
            readonly int _capacity;
            readonly Dictionary<TKey, TValue> _values = new Dictionary<TKey, TValue>();
            readonly Queue<TKey> _order = new Queue<TKey>();

            public Cache(int capacity) { _capacity = capacity; }

            public bool Contains(TKey key) { lock (_values) return _values.ContainsKey(key); }

            /// <summary>
            /// Returns the cached value or builds, stores and returns a new one. If two callers
            /// miss at the same time, both run create; the first to store wins, and the later
            /// caller still gets its own result.
            /// </summary>
            public TValue Get(TKey key, Func<TValue> create)
            {
                lock (_values) if (_values.TryGetValue(key, out TValue cached)) return cached;
                TValue created = create();                     // Outside the lock: downloading can be slow.
                lock (_values)
                {
                    if (!_values.ContainsKey(key))
                    {
                        _values[key] = created;
                        _order.Enqueue(key);
                        while (_order.Count > _capacity) _values.Remove(_order.Dequeue());
                    }
                    return created;
                }
            }
        }

        #endregion

        #region Constructors and serialisation

        /// <summary>
        /// The Nomen supplies the name, description, category, subcategory, order and rank shown in
        /// the interface.
        /// </summary>
        public RoadGraph()
          : base(new Nomen(
            "Road Graph",
            "Download part of a national road network as a graph. " +
            "This component is in development, currently only the Netherlands and Finland are available.",
            "Mesh", "Graph", 20, Rank.Obscure)) { }

        /// <summary>
        /// Used when the component is read back from a saved document.
        /// </summary>
        public RoadGraph(IReader reader) : base(reader) { }

        #endregion

        #region Pin cushion

        IEnumerable<Guid> IPinCushion.SupportedPins
        {
            // The unit system pin is the only one offered.
            get { yield return global::Grasshopper2.Parameters.Standard.UnitSystemPin.Id; }
        }

        #endregion

        #region Inputs

        protected override void AddInputs(ModularInputAdder inputs)
        {
            // Inputs are read by index in Process (Location 0 up to Connected 8), so their order
            // here has to stay the same.
            inputs.RegularAdder.AddText("Location", "Lc", "Place name, address, postal code, 'latitude, longitude' or 'x, y' in national grid metres.",
                Access.Item, Requirement.MustExist)
              .Set("Utrecht");

            inputs.RegularAdder.AddEnum<RoadCountryOption>("Country", "Co", "Country whose road data to use.",
              RoadCountryOption.Automatic, Access.Item, Requirement.MustExist);

            inputs.RegularAdder.AddNumber("Radius", "Rd", "Radius in metres of the area around the location.",
                new UiNumber(0, 1_500, 100, 20_000),
                Access.Item, Requirement.MustExist);

            // Parts are integers; Process casts each one to a road category, and the presets list
            // the named parts for choosing.
            inputs.RegularAdder.AddInteger("Parts", "Pr", "Road parts to include.", Access.Twig, Requirement.MustExist)
              .Set(1, 2, 3, 4)
              .Presets.AddEnum<RoadPart>();

            inputs.RegularAdder.AddEnum<RoadAttribute>("Attributes", "At", "Edge attributes to include.",
              RoadAttribute.Kind, Access.Twig, Requirement.MayBeMissing);

            // Zero elevation disables both height draping and the terrain mesh in Process.
            inputs.RegularAdder.AddNumber("Elevation", "El", "Scaling factor for heights above sea level. Zero skips any elevation download and results in a flat network.",
                new UiNumber(2, 0, 0, 10),
                Access.Item, Requirement.MustExist);

            // Hidden inputs are appended after the regular ones, so Boundary, Tolerance and
            // Connected are indices 6, 7 and 8.
            inputs.AddHiddenCurve("Boundary", "Bn", "Closed boundary in national grid coordinates, which overrides the location and radius.", "Area",
              OpenColor.Teal6, Access.Item, Requirement.MayBeMissing);

            inputs.AddHiddenNumber("Tolerance", "Tl", "Simplification tolerance in metres. Zero keeps every bend.", "Processing",
              OpenColor.Indigo6, Access.Item, Requirement.MustExist)
              .Set(3);

            inputs.AddHiddenBoolean("Connected", "Cn", "If true, only the largest part of the network in which every node can reach every other node is kept.", "Processing",
              OpenColor.Indigo7, Access.Item, Requirement.MustExist)
              .Set(true);
        }

        #endregion

        #region Outputs

        protected override void AddOutputs(ModularOutputAdder outputs)
        {
            // Graph and Attribution take indices 0 and 1, ahead of the hidden outputs named by the
            // constants above.
            outputs.RegularAdder.AddGraph("Graph", "Gf", "Road network graph, centred on the origin.", Access.Item);

            outputs.RegularAdder.AddText("Attribution", "At", "Data sources used to create the graph.", Access.Twig);

            outputs.AddHiddenUvPoint("Centre", "Ce", "Centre of the area in national grid metres, which can be used as a Location.", "Location",
              OpenColor.Teal6, Access.Item).Display = ObjectDisplay.Visible;

            outputs.AddHiddenMesh("Terrain", "Tr", "Terrain mesh of the area, available in the Netherlands when Elevation is not zero.", "Location",
              OpenColor.Teal7, Access.Item);

            outputs.AddHiddenText("Licence", "Li", "Licence of each data source.", "Source",
              OpenColor.Gray6, Access.Twig);
        }

        #endregion

        #region Processing

        /// <summary>
        /// Runs one solve: validates the inputs, resolves the area, gathers data through the
        /// in-memory and disk caches, builds the graph and writes all outputs.
        /// </summary>
        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out string location);
            access.GetItem(1, out RoadCountryOption option);
            access.GetItem(2, out double radius);
            access.GetTwig(3, out Twig<int> partItems);
            access.GetTwig(4, out Twig<int> attributeItems);
            access.GetItem(5, out double elevation);
            access.GetItem(6, out Curve boundaryCurve);
            access.GetItem(7, out double tolerance);
            access.GetItem(8, out bool connected);

            // The scale converts grid metres into document units; ResolveArea divides by it, and
            // output geometry is multiplied by it.
            access.GetUnitScaling(Rhino.UnitSystem.Meters, out double scale);

            if (!RhinoApp.IsInternetAccessAllowed)
            {
                access.AddError("No Internet",
                  "Rhino isn't allowed to access the internet on this computer.");
                return;
            }

            // Null twigs give empty sets, and null items are skipped.
            HashSet<RoadCategory> parts = new HashSet<RoadCategory>(
              partItems?.NonNullItems.Select(p => (RoadCategory)p) ?? Enumerable.Empty<RoadCategory>());
            HashSet<RoadAttribute> attributes = new HashSet<RoadAttribute>(
              attributeItems?.NonNullItems.Select(a => (RoadAttribute)a) ?? Enumerable.Empty<RoadAttribute>());

            if (parts.Count == 0)
            {
                access.AddWarning("No Parts", "No road parts were selected.");
                return;
            }

            // The solution's token is passed to every download and loop, so a cancelled solve
            // stops the work.
            CancellationToken token = access.Solution.Token;

            try
            {
                //Area.

                var sources = new List<(string source, string licence)>();
                if (!ResolveArea(access, location, CountryFromOption(option), radius, boundaryCurve, scale, token,
                    out RoadCountry country, out var boundary, out var origin, sources)) return;

                // The country's own road data source always comes first in the attribution lists,
                // ahead of any search, speed or height sources added later.
                sources.Insert(0, (country.Source, country.Licence));

                //Downloads.

                RoadAttribute speedUnit = attributes.Where(IsSpeed).DefaultIfEmpty(RoadAttribute.Kind).Min();
                // A speed file is needed only when a speed unit is selected and the country's
                // segments carry no speeds of their own.
                string speedPath = speedUnit == RoadAttribute.Kind || country.HasSegmentSpeeds
                    ? null : Settings.Get(country, "SpeedData");
                // SpeedKey may also add a warning or error and return null, in which case no
                // speeds are read in this solve.
                string speedKey = speedUnit == RoadAttribute.Kind || country.HasSegmentSpeeds
                    ? null : SpeedKey(access, country, speedPath);
                // Heights are sampled from a separate grid only when the segments carry no heights
                // themselves.
                bool drapeHeights = elevation != 0 && !country.HasSegmentHeights;

                var box = Box(country, boundary);
                GeoCache disk = DiskCache;

                // Work out, before anything is downloaded or read, which stages will actually happen,
                // so that each gets a share of the progress bar proportional to its size.
                ProgressPlan progress = new ProgressPlan(access);
                int roadStage = -1, speedStage = -1, heightStage = -1;
                // A stage is added only when its data is missing from the in-memory cache; the
                // weight grows by 0.5 for each tile still missing on disk.
                if (!SegmentCache.Contains(box.key))
                    roadStage = progress.Add(0.1 + 0.5 * disk.MissingRoadTiles(country, box.west, box.south, box.east, box.north));
                // Reading a speed file already on disk gets weight 0.1; otherwise it gets weight
                // 3, the largest share of the bar.
                if (speedKey != null && !SpeedCache.Contains(speedKey))
                    speedStage = progress.Add(disk.HasSpeeds(speedPath) ? 0.1 : 3);
                if (drapeHeights && !HeightCache.Contains(box.key))
                    heightStage = progress.Add(0.1 + 0.5 * disk.MissingHeightTiles(box.west, box.south, box.east, box.north));

                // The cache stores every category in the box; the Parts filter is applied to the
                // cached array afterwards.
                RoadSegment[] segments = SegmentCache.Get(box.key,
                  () => disk.Roads(country, box.west, box.south, box.east, box.north, token, progress.Stage(roadStage)))
                  .Where(s => parts.Contains(s.Category)).ToArray();

                if (segments.Length == 0)
                {
                    access.AddWarning("No Roads", "There are no roads of the selected parts in this area.");
                    return;
                }

                // Stays null when no speed file is used, and the speed selector below then falls
                // back to zero for segments without their own speed.
                Dictionary<long, byte> speeds = null;
                if (speedKey != null)
                {
                    speeds = SpeedCache.Get(speedKey,
                      () => disk.Speeds(speedPath, token, progress.Stage(speedStage)));
                    sources.Add(("Wegkenmerkendatabase maximum speeds, Rijkswaterstaat",
                      "CC0 1.0 Universal"));
                }

                // One tag per distinct combination of the selected attributes, shared between edges.
                var tags = new Dictionary<string, int>(StringComparer.Ordinal);
                var tagMeta = new List<MetaData>();
                // Speeds are written only if a unit was chosen and some source of speeds exists.
                bool useSpeeds = speedUnit != RoadAttribute.Kind && (speeds != null || country.HasSegmentSpeeds);

                Geodata.RoadGraph graph = new RoadGraphBuilder(boundary)
                {
                    Token = token,
                }.Build(segments,
                  segment => !useSpeeds ? (byte)0
                    : segment.Speed > 0 ? segment.Speed
                    : speeds != null && speeds.TryGetValue(segment.Id, out byte file) ? file : (byte)0,
                  segment =>
                  {
                      // Segments with the same selected attribute values map to one tag index,
                      // whose metadata is built only on the first encounter.
                      string key = AttributeKey(segment, attributes);
                      if (!tags.TryGetValue(key, out int index))
                      {
                          index = tagMeta.Count;
                          tags[key] = index;
                          tagMeta.Add(AttributeData(segment, attributes));
                      }
                      return index;
                  },
                  Math.Max(0, tolerance), useSpeeds, connected);

                // Segments can lie in the box but outside the boundary, or be removed by the
                // connectivity step, leaving an empty graph.
                if (graph.NodeCount == 0)
                {
                    access.AddWarning("No Roads", "There are no roads of the selected parts inside the boundary.");
                    return;
                }

                // Third dimension.

                double[] height = new double[graph.NodeCount];
                Mesh terrain = null;

                // With segment heights there is no height grid, so a visible Terrain output only
                // gets a remark.
                if (elevation != 0 && country.HasSegmentHeights)
                {
                    height = RoadGraphBuilder.VertexHeights(graph, segments, 10);
                    // Nodes without a height get one filled in, using the edge endpoint arrays for
                    // connectivity.
                    AhnClient.FillGaps(height, graph.A, graph.B);

                    if (ModularOutputs.IsVisible(TerrainOutput))
                        access.AddRemark("No Terrain", $"The terrain mesh is not available for {country.Name}.");
                }
                else if (drapeHeights)
                {
                    HeightGrid grid = HeightCache.Get(box.key,
                      () => disk.Heights(box.west, box.south, box.east, box.north, token, progress.Stage(heightStage)));
                    // Each node takes the grid value at its grid-metre position.
                    for (int i = 0; i < height.Length; i++) height[i] = grid.Sample(graph.X[i], graph.Y[i]);
                    AhnClient.FillGaps(height, graph.A, graph.B);
                    sources.Add(("Actueel Hoogtebestand Nederland (AHN), Rijkswaterstaat",
                      "CC0 1.0 Universal"));

                    // The mesh is built only when the Terrain output is shown, which avoids
                    // meshing the grid when nobody uses it.
                    if (ModularOutputs.IsVisible(TerrainOutput))
                        terrain = TerrainMesh(grid, boundary, origin, elevation, scale, token);
                }
                else if (ModularOutputs.IsVisible(TerrainOutput))
                    access.AddRemark("No Terrain", "The terrain mesh is only available when Elevation is not zero.");

                // Rhino geometry, centred on the origin, in document units.

                var nodes = new Node[graph.NodeCount];
                for (int i = 0; i < nodes.Length; i++)
                    nodes[i] = new Node(new Point3d(graph.X[i] - origin.x, graph.Y[i] - origin.y, height[i] * elevation) * scale);

                var edgeMeta = new MetaDataList();
                var edges = new Edge[graph.EdgeCount];
                for (int i = 0; i < edges.Length; i++)
                {
                    // Tag metadata is shared between edges, and a speed is added to an edge's own
                    // copy only when that edge has a non-zero speed.
                    MetaData meta = tagMeta[graph.Tags[i]];
                    if (useSpeeds && graph.Speeds[i] > 0)
                        meta = meta.Add("Speed", ConvertSpeed(graph.Speeds[i], speedUnit));

                    // A one-way edge is passed as not bidirectional; each edge's metadata goes
                    // into edgeMeta, which is handed to the Edges alongside the edge array.
                    edges[i] = new Edge(graph.A[i], graph.B[i], !graph.OneWay[i], edgeMeta.Add(meta));
                }

                access.SetItem(0, new Graph(new Nodes(nodes, null), new Edges(edges, edgeMeta.ToArray())));
                // Attribution and Licence are parallel lists, so item n of one belongs to item n
                // of the other.
                access.SetTwig(1, sources.Select(s => s.source).ToArray());
                access.SetItem(CentreOutput, new Point2d(origin.x, origin.y));
                access.SetTwig(LicenceOutput, sources.Select(s => s.licence).ToArray());

                if (terrain != null) access.SetItem(TerrainOutput, terrain);
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested) { throw; }
            catch (Exception exception)
            {
                access.AddError("Download Failed", exception.Message);
            }
        }

        /// <summary>
        /// Automatic, and any other option, maps to null, which tells ResolveArea and the location
        /// resolver to detect the country.
        /// </summary>
        static RoadCountry CountryFromOption(RoadCountryOption option)
        {
            switch (option)
            {
                case RoadCountryOption.Netherlands: return RoadCountry.Netherlands;
                case RoadCountryOption.Finland: return RoadCountry.Finland;
                default: return null;
            }
        }

        /// <summary>
        /// Countries are compared by reference against the shared static instances; anything else
        /// maps back to Automatic.
        /// </summary>
        static RoadCountryOption OptionFromCountry(RoadCountry country)
        {
            if (ReferenceEquals(country, RoadCountry.Netherlands)) return RoadCountryOption.Netherlands;
            if (ReferenceEquals(country, RoadCountry.Finland)) return RoadCountryOption.Finland;
            return RoadCountryOption.Automatic;
        }

        /// <summary>
        /// Builds a message action that writes the country into the Country input, showing the
        /// input first if it is hidden, as one undoable step, and then re-runs the solution.
        /// </summary>
        MessageAction UseCountry(RoadCountry country)
        {
            return new MessageAction((obj, message) =>
            {
                var input = (IntegerParameter)Parameters.Input(CountryInput);
                var undo = new Grasshopper2.Undo.ActionList();
                // The undo action is created before the value changes, together with any show step
                // added to the same list.
                undo.Add(new Grasshopper2.Undo.Actions.PersistentDataAction(input, Guid.NewGuid()));
                if (!ModularInputs.IsVisible(CountryInput)) ModularInputs.Show(CountryInput, undo);
                input.Set((int)OptionFromCountry(country));
                Document?.Undo.Do(new Grasshopper2.Undo.VerbNoun("Assign", "Country"), undo);
                // Expiring the input and starting the solution makes the new country take effect
                // at once.
                input.Expire();
                Document?.Solution.Start();
            }, $"Use {country.Name}", $"Set the Country input to {country.Name}.");
        }

        /// <summary>
        /// Offers one action for each supported country except the one given; with null, every
        /// country is offered.
        /// </summary>
        MessageAction[] UseCountries(RoadCountry except = null)
        {
            return RoadCountry.All.Where(c => !ReferenceEquals(c, except)).Select(UseCountry).ToArray();
        }

        /// <summary>
        /// Fills country, boundary (a closed polygon in grid metres) and origin from either the
        /// boundary curve or the location and radius, adds any search source, and checks the size
        /// of the area. Returns false after reporting an error, and the caller then stops the
        /// solve.
        /// </summary>
        bool ResolveArea(IDataAccess access, string location, RoadCountry explicitCountry, double radius,
            Curve boundaryCurve, double scale, CancellationToken token,
            out RoadCountry country, out (double x, double y)[] boundary, out (double x, double y) origin,
            List<(string source, string licence)> sources)
        {
            country = explicitCountry;
            boundary = null;
            origin = (0, 0);

            // A boundary curve overrides the location and radius entirely, so the radius is not
            // checked on this path.
            if (boundaryCurve != null)
            {
                if (!boundaryCurve.IsClosed)
                {
                    access.AddError("Open Boundary", "The boundary curve must be closed.");
                    return false;
                }

                // The curve is sampled at 256 divisions and divided by scale to bring document
                // units back to grid metres.
                double[] ts = boundaryCurve.DivideByCount(256, true);
                boundary = ts.Select(boundaryCurve.PointAt)
                  .Select(p => (x: p.X / scale, y: p.Y / scale)).ToArray();

                double centreX = 0.5 * (boundary.Min(p => p.x) + boundary.Max(p => p.x));
                double centreY = 0.5 * (boundary.Min(p => p.y) + boundary.Max(p => p.y));
                // The origin is the rounded centre of the boundary's bounding box, not its
                // centroid.
                origin = (Math.Round(centreX), Math.Round(centreY));

                RoadCountry fromGrid = RoadCountry.FromGridLocation(origin.x, origin.y);
                // An explicit country wins; the country detected from the grid is used only when
                // Automatic was chosen.
                if (country == null) country = fromGrid;

                if (country == null)
                {
                    access.AddError("Unknown Country",
                      "The boundary does not lie within the national grid of a single supported country. Please choose a country.",
                      UseCountries());
                    return false;
                }
                // An explicitly chosen country that does not contain the origin is an error, with
                // an action to switch to the detected country when there is one.
                if (!country.ContainsGrid(origin.x, origin.y))
                {
                    access.AddError("Outside Country",
                      $"The boundary does not lie within the national grid of {country.Name} ({country.Crs}).",
                      fromGrid == null ? new MessageAction[0] : new[] { UseCountry(fromGrid) });
                    return false;
                }
            }
            else
            {
                // Written as !(radius > 0) so that a NaN radius is rejected as well as zero and
                // negatives.
                if (!(radius > 0))
                {
                    access.AddError("Invalid Radius", "The radius must be larger than zero.");
                    return false;
                }

                var (failure, resolved, fromText) = ResolveLocation(location, explicitCountry, token);

                // Any failure not listed here falls through to treating the result as found.
                switch (failure)
                {
                    case LocationResolver.Failure.UnknownCountry:
                        access.AddError("Unknown Country",
                          $"Could not determine which country '{location}' is in. Please choose a country.", UseCountries());
                        return false;
                    case LocationResolver.Failure.OutsideCountry:
                        access.AddError("Outside Country",
                          $"'{location}' lies in {(fromText == null ? "any supported country" : fromText.Name)}, not in {explicitCountry?.Name}.",
                          fromText == null ? new MessageAction[0] : new[] { UseCountry(fromText) });
                        return false;
                    case LocationResolver.Failure.NotFound:
                        access.AddError("Unknown Location", $"Could not find '{location}' in {resolved.Country.Name}.",
                          UseCountries(resolved.Country));
                        return false;
                }

                country = resolved.Country;
                // The resolved point is rounded to whole metres, which also makes the Centre
                // output a whole-metre point.
                origin = (Math.Round(resolved.Location.X), Math.Round(resolved.Location.Y));
                if (resolved.SearchSource != null) sources.Add(resolved.SearchSource.Value);

                string why = resolved.Reason == null ? string.Empty
                  : $" The country was chosen based on the {resolved.Reason}.";
                access.AddRemark("Location", $"Centred on {resolved.Name}, {country.Name}.{why}");

                (double x, double y) centre = origin;
                // The circle is approximated by 128 points at equal angles around the origin.
                boundary = Enumerable.Range(0, 128).Select(i => 2 * Math.PI * i / 128).Select(a =>
                  (x: centre.x + radius * Math.Cos(a), y: centre.y + radius * Math.Sin(a))).ToArray();
            }

            (double x, double y) centreOfArea = origin;
            // Extent is the largest distance from the origin to a boundary point; a 6,000 m radius
            // gives a warning and a 16,000 m radius an error.
            double extent = boundary.Max(p =>
              Math.Sqrt((p.x - centreOfArea.x) * (p.x - centreOfArea.x) +
                        (p.y - centreOfArea.y) * (p.y - centreOfArea.y)));
            if (extent > MaxRadius)
            {
                access.AddError("Area Too Large",
                  $"The area may not extend more than {MaxRadius / 1000:0} km from its centre.");
                return false;
            }
            if (extent > WarningRadius)
                access.AddWarning("Large Area",
                  $"Areas extending more than {WarningRadius / 1000:0} km from their centre can take minutes to download.");
            return true;
        }

        /// <summary>
        /// Turns the text of a location into a place, remembering each answer for all instances of
        /// the component.
        /// </summary>
        static (LocationResolver.Failure failure, ResolvedLocation location, RoadCountry country)
            ResolveLocation(string location, RoadCountry explicitCountry, CancellationToken token)
        {
            // The key combines the country code (or * for automatic) with the trimmed text, so
            // surrounding spaces do not create separate entries, and failures are cached as well
            // as successes.
            string key = (explicitCountry?.Code ?? "*") + "|" + (location ?? string.Empty).Trim();
            return LocationCache.Get(key, () =>
            {
                var failure = LocationResolver.Resolve(location, explicitCountry, Names,
                  token, out ResolvedLocation resolved, out RoadCountry detected);
                return (failure, resolved, detected);
            });
        }

        /// <summary>The town directory bundled with the component, read once and kept.</summary>
        static PlaceNames Names
        {
            // If the resource cannot be read, the error is logged and an empty directory is kept,
            // so later solves do not retry and resolution carries on without it.
            get
            {
                if (_names == null)
                {
                    try
                    {
                        Assembly assembly = typeof(RoadGraph).Assembly;
                        string uri = Folders.TryFindResourceUri(assembly, "PlaceNames.txt");
                        using (Stream stream = assembly.GetManifestResourceStream(uri))
                        using (var reader = new StreamReader(stream, Encoding.UTF8))
                            _names = new PlaceNames(reader.ReadToEnd().Split('\n'));
                    }
                    catch (Exception ex)
                    {
                        Logger.Add(ex, nameof(RoadGraph) + "." + nameof(Names));
                        _names = new PlaceNames(new string[0]);
                    }
                }
                return _names;
            }
        }

        /// <summary>
        /// Builds a terrain mesh from the height grid cells under the boundary's bounding box,
        /// shifted by the origin, with heights multiplied by Elevation and then scaled to document
        /// units. Returns null when no face survives.
        /// </summary>
        static Mesh TerrainMesh(HeightGrid grid, (double x, double y)[] boundary, (double x, double y) origin,
            double elevation, double scale, CancellationToken token)
        {
            double westOrigin = boundary.Min(p => p.x), eastOrigin = boundary.Max(p => p.x);
            double southOrigin = boundary.Min(p => p.y), northOrigin = boundary.Max(p => p.y);

            // Grid columns run east from MinX and rows run south from MaxY, so the north edge
            // gives the first row; the ranges are clamped to the grid.
            int i0 = Math.Max(0, (int)Math.Floor((westOrigin - grid.MinX) / grid.CellSize));
            int i1 = Math.Min(grid.Width - 1, (int)Math.Ceiling((eastOrigin - grid.MinX) / grid.CellSize));
            int j0 = Math.Max(0, (int)Math.Floor((grid.MaxY - northOrigin) / grid.CellSize));
            int j1 = Math.Min(grid.Height - 1, (int)Math.Ceiling((grid.MaxY - southOrigin) / grid.CellSize));

            // The step keeps each side within MaxTerrainCells; a span of 2,500 cells gives step 3
            // and 834 vertices along that side.
            int step = Math.Max(1, (int)Math.Ceiling(Math.Max(i1 - i0, j1 - j0) / (double)MaxTerrainCells));
            int width = (i1 - i0) / step + 1, height = (j1 - j0) / step + 1;

            Mesh mesh = new Mesh();
            var valid = new bool[width * height];

            for (int j = 0; j < height; j++)
            {
                token.ThrowIfCancellationRequested();
                for (int i = 0; i < width; i++)
                {
                    int column = i0 + i * step, row = j0 + j * step;
                    double x = grid.MinX + (column + 0.5) * grid.CellSize;
                    double y = grid.MaxY - (row + 0.5) * grid.CellSize;
                    // Vertices are placed at cell centres, and NaN marks a cell with no height.
                    float z = grid.Values[row * grid.Width + column];

                    valid[j * width + i] = !float.IsNaN(z);
                    // Cells without data still get a vertex at zero, so the index arithmetic below
                    // stays regular; their faces are skipped, and the unused vertices are removed
                    // by Compact.
                    mesh.Vertices.Add(new Point3d(x - origin.x, y - origin.y, float.IsNaN(z) ? 0 : z * elevation) * scale);
                }
            }

            for (int j = 0; j < height - 1; j++)
                for (int i = 0; i < width - 1; i++)
                {
                    int index = j * width + i;
                    // A quad is made only when all four corner samples have heights.
                    if (!valid[index] || !valid[index + 1] || !valid[index + width] || !valid[index + width + 1])
                        continue;

                    // Faces whose centre lies outside the boundary are left out, so the terrain is cut to the area.
                    double cx = grid.MinX + (i0 + (i + 0.5) * step + 0.5) * grid.CellSize;
                    double cy = grid.MaxY - (j0 + (j + 0.5) * step + 0.5) * grid.CellSize;
                    if (RoadGraphBuilder.Contains(boundary, cx, cy))
                        mesh.Faces.AddFace(index + width, index + width + 1, index + 1, index);
                }

            mesh.Compact();
            mesh.Normals.ComputeNormals();
            return mesh.Faces.Count == 0 ? null : mesh;
        }

        static bool IsSpeed(RoadAttribute attribute)
        {
            return attribute == RoadAttribute.SpeedKilometresPerHour ||
              attribute == RoadAttribute.SpeedMilesPerHour ||
              attribute == RoadAttribute.SpeedMetresPerSecond;
        }

        /// <summary>
        /// Speeds are stored as whole kilometres per hour; for example, 100 km/h gives about 62.14
        /// mph or 27.78 m/s.
        /// </summary>
        static double ConvertSpeed(byte kilometresPerHour, RoadAttribute unit)
        {
            switch (unit)
            {
                case RoadAttribute.SpeedMilesPerHour: return kilometresPerHour / 1.609344;
                case RoadAttribute.SpeedMetresPerSecond: return kilometresPerHour / 3.6;
                default: return kilometresPerHour;
            }
        }

        /// <summary>
        /// Builds the string that decides tag sharing; unselected attributes become empty fields,
        /// and the unit separator character keeps fields from running into each other.
        /// </summary>
        static string AttributeKey(RoadSegment segment, HashSet<RoadAttribute> attributes)
        {
            string Field(RoadAttribute attribute, string value) =>
              attributes.Contains(attribute) ? value : string.Empty;

            return string.Join("\u001F", new[]
            {
                Field(RoadAttribute.Kind, KindName(segment.Category)),
                Field(RoadAttribute.Street, segment.Street),
                Field(RoadAttribute.RoadNumber, segment.RoadNumber),
                Field(RoadAttribute.Authority, segment.Authority),
                Field(RoadAttribute.RoadClass, segment.FunctionalClass),
            });
        }

        /// <summary>
        /// Street and road number are added only when non-empty, and the class only when it parses
        /// as an integer; kind and authority are added whenever selected.
        /// </summary>
        static MetaData AttributeData(RoadSegment segment, HashSet<RoadAttribute> attributes)
        {
            MetaData meta = MetaData.Empty;

            if (attributes.Contains(RoadAttribute.Kind)) meta = meta.Add("Kind", KindName(segment.Category));
            if (attributes.Contains(RoadAttribute.Street) && segment.Street.Length > 0)
                meta = meta.Add("Street", segment.Street);
            if (attributes.Contains(RoadAttribute.RoadNumber) && segment.RoadNumber.Length > 0)
                meta = meta.Add("Road", segment.RoadNumber);
            if (attributes.Contains(RoadAttribute.Authority))
                meta = meta.Add("Authority", segment.Authority);
            if (attributes.Contains(RoadAttribute.RoadClass) && int.TryParse(segment.FunctionalClass, out int roadClass))
                meta = meta.Add("Class", roadClass);

            return meta;
        }

        /// <summary>
        /// Any category not listed here is named Other.
        /// </summary>
        static string KindName(RoadCategory category)
        {
            switch (category)
            {
                case RoadCategory.Motorway: return "Motorway";
                case RoadCategory.MainRoad: return "Main Road";
                case RoadCategory.Street: return "Street";
                case RoadCategory.Residential: return "Residential Zone";
                case RoadCategory.CyclePath: return "Cycle Path";
                case RoadCategory.Footpath: return "Footpath";
                case RoadCategory.PublicTransport: return "Public Transport";
                case RoadCategory.CarPark: return "Car Park";
                case RoadCategory.Ferry: return "Ferry";
                default: return "Other";
            }
        }

        static GeoCache DiskCache
        {
            get { return _diskCache ?? (_diskCache = new GeoCache(System.IO.Path.Combine(Folders.LocalAppDataFolder, "Geodata Caches"))); }
        }

        /// <summary>
        /// Snaps the boundary's bounding box outward to the 250 m grid; for example, x from 1,234
        /// to 1,760 becomes 1,000 to 2,000. The key joins the country code with these bounds and
        /// indexes the segment and height caches.
        /// </summary>
        static (double west, double south, double east, double north, string key) Box(RoadCountry country, (double x, double y)[] boundary)
        {
            double west = Math.Floor(boundary.Min(p => p.x) / CacheGrid) * CacheGrid;
            double south = Math.Floor(boundary.Min(p => p.y) / CacheGrid) * CacheGrid;
            double east = Math.Ceiling(boundary.Max(p => p.x) / CacheGrid) * CacheGrid;
            double north = Math.Ceiling(boundary.Max(p => p.y) / CacheGrid) * CacheGrid;
            return (west, south, east, north, string.Format("{0} {1} {2} {3} {4}", country.Code, west, south, east, north));
        }

        static GeoSettings Settings
        {
            get { return _settings ?? (_settings = new GeoSettings(System.IO.Path.Combine(Folders.LocalAppDataFolder, "Geodata Caches"))); }
        }

        /// <summary>
        /// Lets the user pick a speed file, remembers its path per country in the settings, and
        /// re-solves this component.
        /// </summary>
        MessageAction BrowseForSpeedData(RoadCountry country)
        {
            return new MessageAction((obj, message) =>
            {
                var chooser = new OpenFileDialog { MultiSelect = false, Title = "Select maximum speeds file" };
                chooser.Filters.Add(new FileFilter("Maximum speeds", ".zip", ".dbf"));
                if (chooser.ShowDialog(Editor.ThisOrRhino) != DialogResult.Ok) return;
                Settings.Set(country, "SpeedData", chooser.FileName);
                Expire();
                Document?.Solution.Start();
            }, "Browse For Speed Data…", "Select an already downloaded maximum speeds zip file. The choice is remembered on this computer.");
        }

        /// <summary>
        /// Returns a cache key for the speed file, or null after reporting why the file cannot be
        /// used; with null, the solve continues without speeds.
        /// </summary>
        string SpeedKey(IDataAccess access, RoadCountry country, string path)
        {
            MessageAction browse = BrowseForSpeedData(country);

            // With no path saved, a warning offers both the download page and the Browse action.
            if (string.IsNullOrWhiteSpace(path))
            {
                access.AddWarning("No Speed Data",
                  $"Speed limits in {country.Name} require the national maximum speeds file. Download a monthly zip from " +
                  "rijkswaterstaatdata.nl and select it with the Browse action. It is remembered on this computer.",
                  new MessageAction((obj, message) =>
                  {
                      Folders.ShowUrlInOsBrowser("https://downloads.rijkswaterstaatdata.nl/wkd/geogegevens/Shape/Maximum%20snelheden/");
                  }, "Open Download Page", "Show the monthly maximum speeds files in your web browser."), browse);
                return null;
            }

            if (!File.Exists(path))
            {
                access.AddError("Missing Speed Data",
                  $"The speed data file '{path}' no longer exists.", browse);
                return null;
            }

            // The last write time is part of the key, so replacing the file at the same path leads
            // to a new read instead of stale speeds.
            return $"{System.IO.Path.GetFullPath(path)} {File.GetLastWriteTimeUtc(path).Ticks}";
        }

        #endregion
    }
}
