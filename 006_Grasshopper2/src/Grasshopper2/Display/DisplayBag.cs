/*
 * Gathers what one document object draws for one solution into lists and style-keyed batches, then
 * freezes them into a DisplayCache through ToCache. Each Add method drops null, invalid or
 * rule-hidden input, turns the item's metadata and any DisplayRules overrides into display
 * attributes, stores the result and grows a shared clipping box. Those writes happen under a
 * single lock, so a bag can be filled from several threads. Pips and graph parts are grouped by
 * colour or style so that items styled alike land in one bucket. ToCache copies each non-empty
 * collection into an array and passes null for the empty ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Grasshopper2.Doc;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Types;
using Grasshopper2.Types.Graphs;
using Grasshopper2.Types.Shapes;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using SysDraw = System.Drawing;
using GraphLine = Rhino.Geometry.Line;
using Screen = Eto.Forms.Screen;

namespace Grasshopper2.Display
{
    /// <summary>
    /// Display collector for a specific Grasshopper object. These should:
    /// 1: be thread safe,
    /// 2: keep geometry out of the context of Grasshopper.
    /// This is because the original object may be edited or deleted leading to conflicts or missing data.
    /// </summary>
    public sealed class DisplayBag
    {
        /// <summary>
        /// Guards the collections and _clip. The adding methods take it around their writes, and
        /// the private helpers that append directly expect to be called while it is already held.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Starts empty and grows through Union as items are added, so after filling it encloses
        /// what was drawn. ToCache hands it to the cache as the object's clipping box. The field
        /// must stay non-readonly: BoundingBox is a struct, and Union on a readonly field would act
        /// on a copy and leave the field unchanged.
        /// </summary>
        private BoundingBox _clip = BoundingBox.Empty;

        /// <summary>
        /// Points styled one by one through PointFromMeta, each carrying its own attributes. This
        /// is the slow path next to the colour-keyed pip batches.
        /// </summary>
        private readonly List<DisplayPoint> _points = new List<DisplayPoint>();

        // Pips are stored in per-colour batches, so points sharing the same colour can be drawn in a
        // single call rather than one call per point (which is very slow for large point clouds).
        // Points with no explicit colour share the PlainPips key and are tinted by the point material.
        private static readonly Color PlainPips = new Color(0, 0, 0, 0);
        /// <summary>
        /// Keyed by exact colour equality, so two pips whose colours differ only in alpha go into
        /// separate batches.
        /// </summary>
        private readonly Dictionary<Color, List<Point3d>> _pips = new Dictionary<Color, List<Point3d>>();

        /// <summary>
        /// Arrows, either anchored vectors or the direction markers that AddGraph builds for
        /// one-way edges.
        /// </summary>
        private readonly List<DisplayVector> _vectors = new List<DisplayVector>();
        private readonly List<DisplayPlane> _planes = new List<DisplayPlane>();

        // Graph edges and nodes are stored in per-style batches, so graphs sharing the same styling can
        // be drawn together rather than one call per edge or node (which is very slow for big graphs).
        private readonly Dictionary<GraphEdgeStyle, List<GraphLine>> _graphEdges = new Dictionary<GraphEdgeStyle, List<GraphLine>>();
        private readonly Dictionary<GraphNodeStyle, List<Point3d>> _graphNodes = new Dictionary<GraphNodeStyle, List<Point3d>>();

        /// <summary>
        /// Curves of every CurveKind share this one list: plain curves along with box, tube,
        /// sphere, brep, SubD and surface edges.
        /// </summary>
        private readonly List<DisplayCurve> _curves = new List<DisplayCurve>();
        private readonly List<DisplayWidget> _widgets = new List<DisplayWidget>();
        /// <summary>
        /// Deferred drawing callbacks that AddDrawCall registers, run later with DisplayCallArgs.
        /// </summary>
        private readonly List<DisplayCall> _calls = new List<DisplayCall>();
        private readonly List<DisplayText> _texts = new List<DisplayText>();

        private readonly List<DisplayMesh> _meshes = new List<DisplayMesh>();

        /// <summary>
        /// Together with _solution, identifies the owner of the frozen cache.
        /// </summary>
        private readonly IDocumentObject _object;
        private readonly SolutionId _solution;

        /// <summary>
        /// These four flags are worked out once in the constructor. Hot per-item paths can then
        /// skip Rules calls when no rule of that kind exists, and they never touch a null Rules.
        /// </summary>
        private readonly bool _tintRules;
        private readonly bool _hideRules;
        private readonly bool _pointRules;
        private readonly bool _curveRules;

        /// <summary>
        /// A null obj throws, while a null rules is allowed and simply turns off every rule-based
        /// filter and override.
        /// </summary>
        public DisplayBag(IDocumentObject obj, SolutionId solution, DisplayRules rules)
        {
            _object = obj ?? throw new ArgumentNullException(nameof(obj));
            _solution = solution;
            Rules = rules;

            if (Rules is null)
            {
                _hideRules = false;
                _tintRules = false;
                _pointRules = false;
                _curveRules = false;
            }
            else
            {
                // Show rules also count as hide rules, because any item a show rule does not
                // select is reported hidden through DoesHide.
                _hideRules = rules.ContainsHideRules || rules.ContainsShowRules;
                _tintRules = rules.ContainsTintRules;
                _pointRules = rules.ContainsPointRules;
                _curveRules = rules.ContainsCurveRules;
            }
        }

        /// <summary>
        /// Frozen capture of what this object drew.
        /// </summary>
        public DisplayCache ToCache()
        {
            // Builds the frozen snapshot. Each collection becomes an array, or stays null when
            // empty, so the cache can skip whole categories cheaply. The lock is not taken in
            // here.
            DisplayPointSet points = null;
            if (_points.Count > 0)
                points = DisplayPointSet.Create(_points);

            PipBatch[] pips = null;
            if (_pips.Count > 0)
            {
                // Each colour bucket becomes one PipBatch. PlainPips maps back to a null colour so
                // the cache can tell a material-tinted batch from one given an explicit colour. An
                // explicit colour of exactly (0,0,0,0) equals PlainPips, so it shares that batch
                // and also comes out as null.
                pips = new PipBatch[_pips.Count];
                int i = 0;
                foreach (KeyValuePair<Color, List<Point3d>> kv in _pips)
                    pips[i++] = new PipBatch(kv.Value.ToArray(), kv.Key == PlainPips ? (Color?)null : kv.Key);
            }

            DisplayVector[] vectors = null;
            if (_vectors.Count > 0)
                vectors = _vectors.ToArray();

            DisplayPlane[] planes = null;
            if (_planes.Count > 0)
                planes = _planes.ToArray();

            DisplayCurve[] curves = null;
            if (_curves is not null && _curves.Count > 0)
                curves = _curves.ToArray();

            DisplayText[] texts = null;
            if (_texts is not null && _texts.Count > 0)
                texts = _texts.ToArray();

            DisplayMesh[] meshes = null;
            if (_meshes.Count > 0)
                meshes = _meshes.ToArray();

            DisplayWidget[] widgets = null;
            if (_widgets.Count > 0)
                widgets = _widgets.ToArray();

            DisplayCall[] calls = null;
            if (_calls.Count > 0)
                calls = _calls.ToArray();

            // Each style bucket becomes one batch holding an array of lines or node locations.
            GraphEdgeBatch[] graphEdges = null;
            if (_graphEdges.Count > 0)
            {
                graphEdges = new GraphEdgeBatch[_graphEdges.Count];
                int i = 0;
                foreach (KeyValuePair<GraphEdgeStyle, List<GraphLine>> kv in _graphEdges)
                    graphEdges[i++] = new GraphEdgeBatch(kv.Key, kv.Value.ToArray());
            }

            GraphNodeBatch[] graphNodes = null;
            if (_graphNodes.Count > 0)
            {
                graphNodes = new GraphNodeBatch[_graphNodes.Count];
                int i = 0;
                foreach (KeyValuePair<GraphNodeStyle, List<Point3d>> kv in _graphNodes)
                    graphNodes[i++] = new GraphNodeBatch(kv.Key, kv.Value.ToArray());
            }

            // The argument order of this call must match DisplayCache.Create's parameter list.
            // Note that pips sit after widgets here, not next to points.
            return DisplayCache.Create(_object, _solution, _clip, points, vectors, planes, curves, texts, meshes, widgets, pips, calls, graphEdges, graphNodes);
        }

        public DisplayRules Rules { get; }

        #region points

        /// <summary>
        /// Resolves point styling in a fixed order, with later steps overriding earlier ones. First
        /// come metadata size, alt size, symbol and angle, then colour, then rule tint, rule icon
        /// and rule size. Every size is scaled by the primary screen's logical pixel size at the
        /// end. For example, Size 5 on a screen with a logical pixel size of 1.5 gives a diameter
        /// of 7.5. Empty or null metadata returns a plain DisplayPoint with no attributes.
        /// </summary>
        private DisplayPoint PointFromMeta(Point3d point, MetaData meta)
        {
            DisplayPoint display = new DisplayPoint(point);
            if (meta.IsNullOrEmpty())
                return display;

            var attribs = new DisplayPointAttributes();

            // The value is read as a double first and then as an int, so either numeric form
            // works. Metadata sizes are clamped to 0..10000.
            if (meta.Get(StandardNames.Display.Size, out double dblSize))
                attribs.Diameter = (float)dblSize.Clip(0.0, 10000.0);
            else if (meta.Get(StandardNames.Display.Size, out int intSize))
                attribs.Diameter = intSize.Clip(0, 10000);

            // The alternative size is stored doubled. For example, AltSize 3 becomes a
            // SecondarySize of 6 before pixel scaling, and 9 on a screen with a logical pixel size
            // of 1.5.
            if (meta.Get(StandardNames.Display.AltSize, out double dblAltSize))
                attribs.SecondarySize = 2f * (float)dblAltSize.Clip(0.0, 10000.0);
            else if (meta.Get(StandardNames.Display.AltSize, out int intAltSize))
                attribs.SecondarySize = 2f * intAltSize.Clip(0, 10000);

            if (StandardNames.Display.ParsePointSymbolMetaValue(meta[StandardNames.Display.Symbol].InternalData, out var symbol, out var symbolAngle))
            {
                attribs.PointStyle = symbol;
                // A zero symbol angle leaves RotationRadians null rather than 0, so later steps
                // can tell "no rotation given" apart from a rotation.
                if (!symbolAngle.Equals(0.0))
                    attribs.RotationRadians = (float)symbolAngle;
            }

            // A separate angle entry adds to any angle that came with the symbol; it does not
            // replace it. For example, a symbol at 0.5 rad plus an angle of 0.25 gives 0.75.
            if (StandardNames.Display.ParsePointAngleMetaValue(meta[StandardNames.Display.SymbolAngle].InternalData, out var angle))
            {
                if (attribs.RotationRadians.HasValue)
                    attribs.RotationRadians += (float)angle;
                else
                    attribs.RotationRadians = (float)angle;
            }

            if (meta.Get(StandardNames.Display.Colour, StandardNames.Display.Color, out Color colour))
                attribs.FillColor = colour.ToGdi();

            // Comes after the metadata colour, so a matching tint rule wins over the item's own
            // colour.
            if (_tintRules && Rules.DoesTint(meta, out var tint))
                attribs.FillColor = tint.ToGdi();

            // A matching icon rule replaces the symbol, and its angle adds to any rotation already
            // gathered from metadata.
            if (_pointRules && Rules.DoesIcon(meta, out var icon, out var angleRad))
            {
                attribs.PointStyle = icon;
                if (attribs.RotationRadians.HasValue)
                    attribs.RotationRadians += angleRad;
                else
                    attribs.RotationRadians = angleRad;
            }

            // The rule size overrides the metadata size and is not clamped the way metadata sizes
            // are.
            if (_pointRules && Rules.DoesSize(meta, out var size))
                attribs.Diameter = size;

            // Scaling happens once, after every source has been merged, so metadata and rule sizes
            // both end up in device pixels.
            if (attribs.Diameter.HasValue)
                attribs.Diameter *= Screen.PrimaryScreen.LogicalPixelSize;

            if (attribs.SecondarySize.HasValue)
                attribs.SecondarySize *= Screen.PrimaryScreen.LogicalPixelSize;

            if (attribs.StrokeWidth.HasValue)
                attribs.StrokeWidth *= Screen.PrimaryScreen.LogicalPixelSize;

            return display.WithAttributes(attribs);
        }

        /// <summary>
        /// Null pears, invalid points and hidden points are dropped before the lock is taken, so
        /// filtering costs no contention.
        /// </summary>
        public void AddPoint(Pear<Point3d> point)
        {
            if (point is null)
                return;
            if (!point.Item.IsValid)
                return;
            if (_hideRules && Rules.DoesHide(point.Meta))
                return;

            lock (_lock)
            {
                _clip.Union(point.Item);
                _points.Add(PointFromMeta(point.Item, point.Meta));
            }
        }

        /// <summary>
        /// Each point takes the lock separately, so points added from other threads may interleave
        /// with these.
        /// </summary>
        public void AddPoints(IEnumerable<Pear<Point3d>> points)
        {
            foreach (var point in points)
                AddPoint(point);
        }

        /// <summary>
        /// Works like the 3D overload, but lifts the point with To3d and makes sure a symbol is
        /// named before styling it.
        /// </summary>
        public void AddPoint(Pear<Point2d> point)
        {
            if (point is null)
                return;
            if (!point.Item.IsValid)
                return;
            if (_hideRules && Rules.DoesHide(point.Meta))
                return;

            lock (_lock)
            {
                Point3d location = point.Item.To3d();
                _clip.Union(location);

                // 2D points default to symbol 4 when they name no symbol. When the metadata is
                // non-empty but has no symbol, it is extended rather than replaced, so its colour
                // and size entries are carried over.
                MetaData meta = point.Meta;
                if (meta.IsNullOrEmpty())
                    meta = MetaData.Empty.Add(StandardNames.Display.Symbol, 4);
                else if (!meta.ContainsName(StandardNames.Display.Symbol))
                    meta = meta.Add(StandardNames.Display.Symbol, 4);

                _points.Add(PointFromMeta(location, meta));
            }
        }

        public void AddPoints(IEnumerable<Pear<Point2d>> points)
        {
            foreach (var point in points)
                AddPoint(point);
        }

        /// <summary>
        /// Adds a whole list under one metadata value, so every point in the call gets the same
        /// colour and joins one batch. Null or empty lists and hidden metadata add nothing.
        /// </summary>
        internal void AddPips(IList<Point3d> points, MetaData meta)
        {
            if (points is null || points.Count == 0)
                return;
            if (_hideRules && Rules.DoesHide(meta))
                return;

            // The PlainPips key is used for points without an explicit colour; these are tinted by the point
            // material itself, so they share one batch regardless of that material.
            Color colour = PlainPips;
            // The metadata colour is read first and a rule tint then replaces it. Points with
            // neither stay in the PlainPips batch.
            if (!meta.IsNullOrEmpty())
            {
                if (meta.Get(StandardNames.Display.Colour, StandardNames.Display.Color, out Color c))
                    colour = c;
                if (_tintRules && Rules.DoesTint(meta, out var tint))
                    colour = tint;
            }

            // The bounding box is computed before the lock is taken, which keeps the locked
            // section down to the dictionary work.
            BoundingBox clip = new BoundingBox(points);
            lock (_lock)
            {
                // Calls that share a colour add to the same batch, so pips from separate calls end
                // up drawn together.
                if (!_pips.TryGetValue(colour, out List<Point3d> batch))
                {
                    batch = new List<Point3d>(points.Count);
                    _pips.Add(colour, batch);
                }
                // AddRange copies the Point3d values, so the caller may change or reuse its list
                // afterwards.
                batch.AddRange(points);
                _clip.Union(clip);
            }
        }

        #endregion

        #region vectors

        /// <summary>
        /// The metadata goes into DisplayVector itself. Only the rule overrides are applied here,
        /// each setting its value together with its Has flag so the drawing code knows an override
        /// exists.
        /// </summary>
        private DisplayVector VectorFromMeta(GraphLine axis, MetaData meta)
        {
            DisplayVector display = new DisplayVector(axis, meta);
            if (meta is null)
                return display;

            if (_tintRules && Rules.DoesTint(meta, out var tint))
            {
                display.Colour = tint.ToGdi();
                display.HasColour = true;
            }
            if (_curveRules && Rules.DoesWide(meta, out var wide))
            {
                display.Width = wide;
                display.HasWidth = true;
            }
            return display;
        }

        /// <summary>
        /// A vector is drawn only when its metadata carries an Anchor point. Without one there is
        /// no place to start the arrow, so it is skipped.
        /// </summary>
        public void AddVector(Pear<Vector3d> pear)
        {
            if (!Pear.HasMeta(pear))
                return;
            if (!pear.Meta.Get(StandardNames.Display.Anchor, out Point3d anchor))
                return;
            if (_hideRules && Rules.DoesHide(pear.Meta))
                return;

            // Line(Point3d, Vector3d) spans from the anchor to the anchor plus the vector. For
            // example, anchor (1,0,0) with vector (0,2,0) gives a segment ending at (1,2,0).
            GraphLine line = new GraphLine(anchor, pear.Item);
            lock (_lock)
            {
                _clip.Union(line.BoundingBox);
                _vectors.Add(VectorFromMeta(line, pear.Meta));
            }
        }

        public void AddVectors(IEnumerable<Pear<Vector3d>> pears)
        {
            foreach (var vector in pears)
                AddVector(vector);
        }

        /// <summary>
        /// Pre-built vectors are appended as they are: no hide, tint or width rules are applied,
        /// and _clip is left unchanged.
        /// </summary>
        public void AddVectors(IEnumerable<DisplayVector> vectors)
        {
            lock (_lock)
            {
                _vectors.AddRange(vectors);
            }
        }

        #endregion

        #region planes

        /// <summary>
        /// A tint rule colours the outline and both axes the same, and sets all three Has flags so
        /// every part of the plane shows the tint.
        /// </summary>
        private DisplayPlane PlaneFromMeta(Plane plane, MetaData meta)
        {
            DisplayPlane display = new DisplayPlane(plane, meta);

            if (_tintRules && Rules.DoesTint(meta, out var tint))
            {
                display.LineColour = tint.ToGdi();
                display.XAxisColour = display.LineColour;
                display.YAxisColour = display.LineColour;
                display.HasLineColour = true;
                display.HasXAxisColour = true;
                display.HasYAxisColour = true;
            }

            return display;
        }

        /// <summary>
        /// Wraps the bare plane in a Pear and goes through the same filtering as metadata-carrying
        /// planes.
        /// </summary>
        public void AddPlane(Plane plane)
        {
            AddPlane(Pear<Plane>.Create(plane));
        }

        public void AddPlane(Pear<Plane> pear)
        {
            if (pear is null)
                return;
            if (!pear.Item.IsValid)
                return;
            if (_hideRules && Rules.DoesHide(pear.Meta))
                return;

            lock (_lock)
            {
                Plane p = pear.Item;
                _planes.Add(PlaneFromMeta(p, pear.Meta));
                // Only the origin is added to the clipping box, not the extent of the drawn plane.
                _clip.Union(p.Origin);
            }
        }

        public void AddPlanes(Plane[] planes)
        {
            foreach (Plane plane in planes)
                AddPlane(plane);
        }

        public void AddPlanes(IEnumerable<Pear<Plane>> pears)
        {
            foreach (var plane in pears)
                AddPlane(plane);
        }

        #endregion

        #region graphs

        // The stroke width used when an edge's styling does not specify one.
        private const float DefaultEdgeStroke = 1.0f;

        /// <summary>
        /// The guard against degenerately small node diameters.
        /// </summary>
        private const float MinimumNodeDiameter = 1.0f;

        /// <summary>
        /// Builds the style key for one edge, with later steps overriding earlier ones. Metadata
        /// stroke, colour and dashes come first, then rule tint, then rule width and dash. Empty
        /// metadata gets a default-width, uncoloured, solid style, so bare edges share one bucket.
        /// For example, int Stroke 2 with a solid dash pattern gives width 2, no colour and a null
        /// pattern.
        /// </summary>
        private GraphEdgeStyle EdgeStyleFromMeta(MetaData meta)
        {
            if (meta.IsNullOrEmpty())
                return new GraphEdgeStyle(DefaultEdgeStroke, null, null);

            float width = DefaultEdgeStroke;
            if (meta.Get(StandardNames.Display.Stroke, out double strokeDbl))
                width = (float)strokeDbl;
            else if (meta.Get(StandardNames.Display.Stroke, out int strokeInt))
                width = strokeInt;

            Color? colour = null;
            if (meta.Get(StandardNames.Display.Colour, StandardNames.Display.Color, out Color c))
                colour = c;

            Dash8 pattern = null;
            // The dash entry counts only if ParseDashPattern accepts it; an unparsable value
            // leaves the edge solid.
            if (meta.Get(StandardNames.Display.Dashes, out object dashData) && StandardNames.Display.ParseDashPattern(dashData, out Dash8 parsed))
                pattern = parsed;

            if (_tintRules && Rules.DoesTint(meta, out var tint))
                colour = tint;
            if (_curveRules)
            {
                if (Rules.DoesWide(meta, out float ruleWidth))
                    width = ruleWidth;
                if (Rules.DoesDash(meta, out Dash8 rulePattern))
                    pattern = rulePattern;
            }

            // A solid dash pattern adds nothing to plain rendering and would block drawing as one batch.
            if (pattern is not null && pattern.IsSolid)
                pattern = null;

            // The width is clamped to 0..10000. Because the result is a dictionary key, edges
            // whose styles compare equal go into the same bucket.
            return new GraphEdgeStyle(FloatingPointExtensionMethods.Clip(width, 0.0f, 10000.0f), colour, pattern);
        }

        /// <summary>
        /// Whether a node's own metadata gives it a symbol, ruling out the batched circle. A missing
        /// entry says nothing, so the typical bare node renders through the batch as always.
        /// </summary>
        private bool NodeHasSymbol(MetaData meta)
        {
            if (meta.IsNullOrEmpty())
                return false;
            if (meta.ContainsName(StandardNames.Display.Symbol))
                return true;
            // Only whether an icon rule matches matters here; the icon and angle it reports are
            // thrown away.
            return _pointRules && Rules.DoesIcon(meta, out _, out _);
        }

        /// <summary>
        /// Starts from a diameter based on the thickest edge at the node. A metadata size overrides
        /// it, and a rule size overrides that. Unlike PointFromMeta, nothing here scales by the
        /// screen's logical pixel size. For example, a node whose thickest edge is 2 and which has
        /// no size entry gets a diameter of 5.
        /// </summary>
        private GraphNodeStyle NodeStyleFromMeta(MetaData meta, float thickestEdge)
        {
            float diameter = DefaultNodeDiameter(thickestEdge);
            if (meta.IsNullOrEmpty())
                return new GraphNodeStyle(diameter, null);

            if (meta.Get(StandardNames.Display.Size, out double sizeDbl))
                diameter = (float)sizeDbl;
            else if (meta.Get(StandardNames.Display.Size, out int sizeInt))
                diameter = sizeInt;

            Color? colour = null;
            if (meta.Get(StandardNames.Display.Colour, StandardNames.Display.Color, out Color c))
                colour = c;

            if (_tintRules && Rules.DoesTint(meta, out var tint))
                colour = tint;
            if (_pointRules && Rules.DoesSize(meta, out float size))
                diameter = size;

            // The clamp to 0..10000 also catches negative metadata sizes, which come out as 0.
            return new GraphNodeStyle(FloatingPointExtensionMethods.Clip(diameter, 0.0f, 10000.0f), colour);
        }

        /// <summary>
        /// A node's diameter scales with the thickest edge it carries — or sits alone as — so the knots
        /// swell in proportion to their links, while still out-resolving the strokes by a breathing margin.
        /// </summary>
        private static float DefaultNodeDiameter(float thickestEdge)
        {
            // Examples: an isolated node (thickest edge 0) gets max(1, 0) + 3 = 4; a node on a 2.5
            // stroke edge gets 5.5.
            return Math.Max(MinimumNodeDiameter, thickestEdge) + 3.0f;
        }

        /// <summary>
        /// Adds a value to the bucket for the given key, creating the bucket when needed.
        /// </summary>
        private static void AddToBucket<TKey, TValue>(Dictionary<TKey, List<TValue>> buckets, TKey key, TValue value)
        {
            // Takes no lock of its own. AddGraph only uses it on local dictionaries that no other
            // thread can see.
            if (!buckets.TryGetValue(key, out List<TValue> bucket))
            {
                bucket = new List<TValue>();
                buckets.Add(key, bucket);
            }
            bucket.Add(value);
        }

        /// <summary>
        /// Merges one batch set's buckets into another, keeping styles that already exist.
        /// </summary>
        private static void MergeBuckets<TKey, TValue>(Dictionary<TKey, List<TValue>> target, Dictionary<TKey, List<TValue>> source)
        {
            // When a key is missing from the target, the source's list object is moved in as it
            // is, not copied, so the source must not be changed afterwards. It must be called
            // while _lock is held.
            foreach (KeyValuePair<TKey, List<TValue>> kv in source)
            {
                if (target.TryGetValue(kv.Key, out List<TValue> bucket))
                    bucket.AddRange(kv.Value);
                else
                    target.Add(kv.Key, kv.Value);
            }
        }

        /// <summary>
        /// Works in two passes. The edges go first, to style and bucket them and to record the
        /// thickest stroke at each node; the nodes then use those widths for their default size.
        /// Everything is gathered locally and merged under one lock at the end. A null pear or
        /// hidden graph adds nothing.
        /// </summary>
        public void AddGraph(Pear<Graph> graph)
        {
            if (graph is null)
                return;
            if (_hideRules && Rules.DoesHide(graph.Meta))
                return;

            Graph data = graph.Item;

            // The batch buckets are built locally and merged in once at the end, so the lock is only
            // taken once for the merge.
            var edges = new Dictionary<GraphEdgeStyle, List<GraphLine>>();
            var nodes = new Dictionary<GraphNodeStyle, List<Point3d>>();
            var points = new List<DisplayPoint>();
            var vectors = new List<DisplayVector>();

            // Each node notes the thickest edge leaving it, so a node's diameter follows its links
            // unless the node pins its own size.
            float[] nodeSpans = new float[data.Nodes.Count];
            // Edge indices e.A and e.B index straight into nodeSpans and Nodes, so they must lie
            // within the node count.
            for (int i = 0; i < data.Edges.Count; i++)
            {
                Edge e = data.Edges[i];
                MetaData edgeMeta = data.Edges.Attributes(e.Attributes);
                GraphEdgeStyle style = EdgeStyleFromMeta(edgeMeta);
                // The node widths are updated before the zero-length check below, so an edge whose
                // ends coincide still makes its nodes larger.
                if (style.Stroke > nodeSpans[e.A])
                    nodeSpans[e.A] = style.Stroke;
                if (style.Stroke > nodeSpans[e.B])
                    nodeSpans[e.B] = style.Stroke;

                Point3d nodeA = data.Nodes[e.A].Location;
                Point3d nodeB = data.Nodes[e.B].Location;
                // Edges whose ends lie within 1e-12 of each other draw neither a line nor an
                // arrow.
                if (nodeA.EpsilonEquals(nodeB, 1e-12))
                    continue;

                AddToBucket(edges, style, new GraphLine(nodeA, nodeB));

                // A one-way edge also gets an arrow vector running from A to B on the same
                // segment. The arrow metadata starts from arrow 4 and the edge's resolved stroke,
                // and is merged with the edge's own metadata under MergeBehaviour.Keep.
                if (!e.Bidirectional)
                {
                    MetaData arrowMeta = MetaData.Empty
                        .Add(StandardNames.Display.Arrow, 4)
                        .Add(StandardNames.Display.Stroke, (double)style.Stroke);
                    arrowMeta = MetaData.Merge(MergeBehaviour.Keep, arrowMeta, edgeMeta);
                    // The arrow is built directly rather than through VectorFromMeta, so no vector
                    // rule overrides are applied to it here.
                    vectors.Add(new DisplayVector(new GraphLine(nodeA, nodeB), arrowMeta));
                }
            }

            for (int i = 0; i < data.Nodes.Count; i++)
            {
                Node node = data.Nodes[i];
                MetaData nodeMeta = data.Nodes.Attributes(node.Attributes);

                // A node with a symbol leaves the batch and becomes a single DisplayPoint. Nodes
                // without one go into a style bucket below.
                if (NodeHasSymbol(nodeMeta))
                {
                    // A fixedly sized symbol is drawn individually, with any missing size pinned to the
                    // same thickness-driven default the batch uses.
                    if (!nodeMeta.ContainsName(StandardNames.Display.Size))
                        nodeMeta = nodeMeta.Add(StandardNames.Display.Size, (double)DefaultNodeDiameter(nodeSpans[i]));
                    // For example, a symbol node whose thickest edge is 2 and which has no Size
                    // entry gets Size 5.0 added before PointFromMeta. PointFromMeta then applies
                    // its own clamping and pixel scaling.
                    points.Add(PointFromMeta(node.Location, nodeMeta));
                    continue;
                }

                AddToBucket(nodes, NodeStyleFromMeta(nodeMeta, nodeSpans[i]), node.Location);
            }

            // One locked step publishes the whole graph. Other threads see all of its parts added
            // together, and none of them in between.
            lock (_lock)
            {
                // The clipping box grows by the node bounds, which also cover every edge because
                // edges only join nodes.
                _clip.Union(data.Nodes.Bounds);
                MergeBuckets(_graphEdges, edges);
                MergeBuckets(_graphNodes, nodes);
                _points.AddRange(points);
                _vectors.AddRange(vectors);
            }
        }

        public void AddGraphs(IEnumerable<Pear<Graph>> graphs)
        {
            foreach (var graph in graphs)
                AddGraph(graph);
        }

        #endregion

        #region curves

        /// <summary>
        /// The metadata goes into DisplayCurve. Only tint, width and dash rules are applied here,
        /// each setting its Has flag. Null metadata returns the curve without checking any rules.
        /// </summary>
        private DisplayCurve CurveFromMeta(Curve curve, CurveKind kind, MetaData meta)
        {
            DisplayCurve display = new DisplayCurve(curve, kind, meta);
            if (meta is null)
                return display;

            if (_tintRules && Rules.DoesTint(meta, out var tint))
            {
                display.Colour = tint.ToGdi();
                display.HasColour = true;
            }
            if (_curveRules && Rules.DoesWide(meta, out var stroke))
            {
                display.Stroke = stroke;
                display.HasStroke = true;
            }
            if (_curveRules && Rules.DoesDash(meta, out var dash))
            {
                display.Pattern = dash;
                display.HasPattern = true;
            }
            return display;
        }

        /// <summary>
        /// Returns true only when every step succeeds in turn: a Diffuse colour in the metadata, a
        /// closed and planar boundary, a polyline, and a mesh built from that polyline. It returns
        /// false at the first step that fails.
        /// </summary>
        private static bool AddCurveInterior(Curve boundary, MetaData meta)
        {
            if (meta is null)
                return false;

            // Should we add a face?
            if (!meta.TryGet(StandardNames.Display.Diffuse, out Color col))
                return false;
            if (!boundary.IsClosed)
                return false;
            if (!boundary.IsPlanar())
                return false;

            // Get polyline
            if (!boundary.TryGetPolyline(out Polyline polyline))
                polyline = boundary.ToPolyline(boundary.SpanCount * 24, 6, 0.17453292519943295, double.MaxValue, 0.0, 100.0, -1.0, -1.0, true)
                                   .ToPolyline();
            if (polyline is null)
                return false;

            // Create mesh
            Mesh m = Mesh.CreateFromClosedPolyline(polyline);
            if (m is null)
                return false;

            // Normals are computed only when the mesh came without any.
            if (m.Normals.Count == 0)
                m.Normals.ComputeNormals();

            // Paints every vertex with the single Diffuse colour.
            m.VertexColors.CreateMonotoneMesh(col.ToGdi());
            return true;
        }

        /// <summary>
        /// The typed overloads below share one pattern: filter null, invalid and hidden input,
        /// convert the item to a Curve, style it with CurveFromMeta, then store it through
        /// AddCurve(DisplayCurve), which takes the lock.
        /// </summary>
        public void AddCurve(Pear<GraphLine> pear)
        {
            if (pear is null)
                return;
            if (!pear.Item.IsValid)
                return;
            if (_hideRules && Rules.DoesHide(pear.Meta))
                return;

            AddCurve(CurveFromMeta(new LineCurve(pear.Item), CurveKind.Curve, pear.Meta));
        }

        public void AddCurve(Pear<Polyline> pear)
        {
            if (pear is null)
                return;
            if (!pear.Item.IsValid)
                return;
            if (_hideRules && Rules.DoesHide(pear.Meta))
                return;

            AddCurve(CurveFromMeta(new PolylineCurve(pear.Item), CurveKind.Curve, pear.Meta));
        }

        public void AddCurve(Pear<Rectangle3d> pear)
        {
            if (pear is null)
                return;
            if (!pear.Item.IsValid)
                return;
            if (_hideRules && Rules.DoesHide(pear.Meta))
                return;

            // Rectangles and triangles are converted to polylines, so they are stored and drawn as
            // polyline curves.
            AddCurve(CurveFromMeta(new PolylineCurve(pear.Item.ToPolyline()), CurveKind.Curve, pear.Meta));
        }

        public void AddCurve(Pear<Triangle> pear)
        {
            if (pear is null)
                return;
            if (!pear.Item.IsValid)
                return;
            if (_hideRules && Rules.DoesHide(pear.Meta))
                return;

            AddCurve(CurveFromMeta(new PolylineCurve(pear.Item.ToPolyline()), CurveKind.Curve, pear.Meta));
        }

        /// <summary>
        /// Circles and arcs both become ArcCurve.
        /// </summary>
        public void AddCurve(Pear<Circle> pear)
        {
            if (pear is null)
                return;
            if (!pear.Item.IsValid)
                return;
            if (_hideRules && Rules.DoesHide(pear.Meta))
                return;

            AddCurve(CurveFromMeta(new ArcCurve(pear.Item), CurveKind.Curve, pear.Meta));
        }

        public void AddCurve(Pear<Arc> pear)
        {
            if (pear is null)
                return;
            if (!pear.Item.IsValid)
                return;
            if (_hideRules && Rules.DoesHide(pear.Meta))
                return;

            AddCurve(CurveFromMeta(new ArcCurve(pear.Item), CurveKind.Curve, pear.Meta));
        }

        public void AddCurve(Pear<Curve> pear)
        {
            if (pear is null)
                return;
            if (!pear.Item.IsValid)
                return;
            if (_hideRules && Rules.DoesHide(pear.Meta))
                return;

            // The Curve from the pear is passed on as it is, without conversion.
            AddCurve(CurveFromMeta(pear.Item, CurveKind.Curve, pear.Meta));
        }

        /// <summary>
        /// Stores an already styled curve with no hide check. The clip grows by
        /// GetBoundingBox(false), the fast box, which may be looser than the exact one.
        /// </summary>
        public void AddCurve(DisplayCurve curve)
        {
            lock (_lock)
            {
                _curves.Add(curve);
                _clip.Union(curve.Curve.GetBoundingBox(false));
            }
        }

        public void AddCurves(IEnumerable<Pear<GraphLine>> pears)
        {
            foreach (var line in pears)
                AddCurve(line);
        }

        public void AddCurves(IEnumerable<Pear<Polyline>> pears)
        {
            foreach (var polyline in pears)
                AddCurve(polyline);
        }

        public void AddCurves(IEnumerable<Pear<Rectangle3d>> pears)
        {
            foreach (var rectangle in pears)
                AddCurve(rectangle);
        }

        public void AddCurves(IEnumerable<Pear<Triangle>> pears)
        {
            foreach (var triangle in pears)
                AddCurve(triangle);
        }

        public void AddCurves(IEnumerable<Pear<Circle>> pears)
        {
            foreach (var circle in pears)
                AddCurve(circle);
        }

        public void AddCurves(IEnumerable<Pear<Arc>> pears)
        {
            foreach (var arc in pears)
                AddCurve(arc);
        }

        public void AddCurves(IEnumerable<Pear<Curve>> pears)
        {
            foreach (var curve in pears)
                AddCurve(curve);
        }

        #endregion

        #region widgets

        /// <summary>
        /// Stores a widget with no hide check and grows the clip by the widget's own bounding box.
        /// </summary>
        public void AddWidget(DisplayWidget widget)
        {
            lock (_lock)
            {
                _widgets.Add(widget);
                _clip.Union(widget.BoundingBox);
            }
        }

        /// <summary>
        /// Registers callbacks for drawing wires and faces; either may be null, but not both. An
        /// invalid clipping box leaves _clip unchanged, so the call still runs but does not widen
        /// the object's bounds.
        /// </summary>
        internal void AddDrawCall(Action<DisplayCallArgs> wires, Action<DisplayCallArgs> faces, BoundingBox clipping)
        {
            if (wires is null && faces is null)
                return;

            lock (_lock)
            {
                _calls.Add(new DisplayCall(wires, faces));
                if (clipping.IsValid)
                    _clip.Union(clipping);
            }
        }

        #endregion

        #region text

        /// <summary>
        /// Text styling takes only the tint rule; width, dash and size rules do not apply to text.
        /// </summary>
        private DisplayText TextFromMeta(Text3d text, MetaData meta)
        {
            DisplayText display = new DisplayText(text, meta);

            if (_tintRules && Rules.DoesTint(meta, out var tint))
            {
                display.Colour = tint.ToGdi();
                display.HasColour = true;
            }
            return display;
        }

        private DisplayText TextFromMeta(TextDot dot, MetaData meta)
        {
            DisplayText display = new DisplayText(dot, meta);

            if (_tintRules && Rules.DoesTint(meta, out var tint))
            {
                display.Colour = tint.ToGdi();
                display.HasColour = true;
            }
            return display;
        }

        /// <summary>
        /// Text that is null, empty or whitespace is dropped, since it would draw nothing.
        /// </summary>
        public void AddText(Pear<Text3d> pear)
        {
            if (pear is null)
                return;
            if (string.IsNullOrWhiteSpace(pear.Item.Text))
                return;
            if (_hideRules && Rules.DoesHide(pear.Meta))
                return;

            lock (_lock)
            {
                _texts.Add(TextFromMeta(pear.Item, pear.Meta));
                // The clip grows by an estimated text box rather than exact glyph bounds.
                _clip.Union(pear.Item.EstimateBoundingBox());
            }
        }

        public void AddTexts(IEnumerable<Pear<Text3d>> pears)
        {
            foreach (var text in pears)
                AddText(text);
        }

        public void AddText(Pear<TextDot> pear)
        {
            if (pear is null)
                return;
            if (string.IsNullOrWhiteSpace(pear.Item.Text))
                return;
            if (_hideRules && Rules.DoesHide(pear.Meta))
                return;

            lock (_lock)
            {
                _texts.Add(TextFromMeta(pear.Item, pear.Meta));
                // Only the dot's anchor point joins the clip, not the extent of its label.
                _clip.Union(pear.Item.Point);
            }
        }

        public void AddTexts(IEnumerable<Pear<TextDot>> pears)
        {
            foreach (var dot in pears)
                AddText(dot);
        }

        #endregion

        #region meshes

        /// <summary>
        /// Classifies a mesh as planar when a plane can be fitted through its vertices and none
        /// lies more than 0.001 from it. For example, a quad with one corner lifted by 0.01 is
        /// curved. If the plane fit fails, the mesh is also classed as curved.
        /// </summary>
        private static FaceKind MeshKind(Mesh m)
        {
            Point3d[] points = m.Vertices.ToPoint3dArray();
            PlaneFitResult fit = Plane.FitPlaneToPoints(points, out Plane plane);

            const double epsilon = 0.001;

            if (fit != PlaneFitResult.Failure)
            {
                foreach (var point in points)
                {
                    if (Math.Abs(plane.DistanceTo(point)) > epsilon)
                        return FaceKind.CurvedNatural;
                }
                return FaceKind.PlanarNatural;
            }
            else
            {
                return FaceKind.CurvedNatural;
            }
        }

        /// <summary>
        /// Stores the drawEdges flag and then applies only the tint rule, setting HasColour when it
        /// matches.
        /// </summary>
        private DisplayMesh MeshFromMeta(Mesh mesh, FaceKind kind, MetaData meta, bool drawEdges = false)
        {
            DisplayMesh display = new DisplayMesh(mesh, kind, meta);
            display.DrawEdges = drawEdges;
            if (_tintRules && Rules.DoesTint(meta, out var tint))
            {
                display.Colour = tint.ToGdi();
                display.HasColour = true;
            }

            return display;
        }

        /// <summary>
        /// By default, mesh edges are not drawn.
        /// </summary>
        public void AddMesh(Pear<Mesh> mesh)
        {
            AddMesh(mesh, false);
        }

        public void AddMesh(Pear<Mesh> mesh, bool drawEdges)
        {
            if (mesh is null)
                return;
            if (_hideRules && Rules.DoesHide(mesh.Meta))
                return;

            lock (_lock)
            {
                // MeshKind is worked out inside the lock, so large meshes hold the lock while
                // their vertices are checked against the plane.
                DisplayMesh display = MeshFromMeta(mesh.Item, MeshKind(mesh.Item), mesh.Meta, drawEdges);
                _meshes.Add(display);
                _clip.Union(mesh.Item.GetBoundingBox(false));
            }
        }

        public void AddMeshes(IEnumerable<Pear<Mesh>> meshes)
        {
            AddMeshes(meshes, false);
        }

        public void AddMeshes(IEnumerable<Pear<Mesh>> meshes, bool drawEdges)
        {
            foreach (var mesh in meshes)
                AddMesh(mesh, drawEdges);
        }

        internal static Mesh MergeMeshes(params Mesh[] meshes)
        {
            return new Mesh();
        }

        #endregion

        #region shapes

        /// <summary>
        /// Draws the twelve box edges, grouped into four edges per axis. The group for an axis
        /// whose interval length is zero is skipped. A flat box with zero Z length therefore adds
        /// the X and Y groups, eight lines in all, and the pairs that differ only in z lie on top
        /// of each other. The faces are added as one planar mesh.
        /// </summary>
        public void AddBox(Pear<Box> pear)
        {
            if (pear is null)
                return;
            if (_hideRules && Rules.DoesHide(pear.Meta))
                return;

            lock (_lock)
            {
                Box bbox = pear.Item;
                if (bbox.X.Length != 0)
                {
                    _curves.Add(CurveFromMeta(new LineCurve(new GraphLine(bbox.PointAt(0, 0, 0), bbox.PointAt(1, 0, 0))), CurveKind.InnerEdge, pear.Meta));
                    _curves.Add(CurveFromMeta(new LineCurve(new GraphLine(bbox.PointAt(0, 0, 1), bbox.PointAt(1, 0, 1))), CurveKind.InnerEdge, pear.Meta));
                    _curves.Add(CurveFromMeta(new LineCurve(new GraphLine(bbox.PointAt(0, 1, 0), bbox.PointAt(1, 1, 0))), CurveKind.InnerEdge, pear.Meta));
                    _curves.Add(CurveFromMeta(new LineCurve(new GraphLine(bbox.PointAt(0, 1, 1), bbox.PointAt(1, 1, 1))), CurveKind.InnerEdge, pear.Meta));
                }
                if (bbox.Y.Length != 0)
                {
                    _curves.Add(CurveFromMeta(new LineCurve(new GraphLine(bbox.PointAt(0, 0, 0), bbox.PointAt(0, 1, 0))), CurveKind.InnerEdge, pear.Meta));
                    _curves.Add(CurveFromMeta(new LineCurve(new GraphLine(bbox.PointAt(0, 0, 1), bbox.PointAt(0, 1, 1))), CurveKind.InnerEdge, pear.Meta));
                    _curves.Add(CurveFromMeta(new LineCurve(new GraphLine(bbox.PointAt(1, 0, 0), bbox.PointAt(1, 1, 0))), CurveKind.InnerEdge, pear.Meta));
                    _curves.Add(CurveFromMeta(new LineCurve(new GraphLine(bbox.PointAt(1, 0, 1), bbox.PointAt(1, 1, 1))), CurveKind.InnerEdge, pear.Meta));
                }
                if (bbox.Z.Length != 0)
                {
                    _curves.Add(CurveFromMeta(new LineCurve(new GraphLine(bbox.PointAt(0, 0, 0), bbox.PointAt(0, 0, 1))), CurveKind.InnerEdge, pear.Meta));
                    _curves.Add(CurveFromMeta(new LineCurve(new GraphLine(bbox.PointAt(0, 1, 0), bbox.PointAt(0, 1, 1))), CurveKind.InnerEdge, pear.Meta));
                    _curves.Add(CurveFromMeta(new LineCurve(new GraphLine(bbox.PointAt(1, 0, 0), bbox.PointAt(1, 0, 1))), CurveKind.InnerEdge, pear.Meta));
                    _curves.Add(CurveFromMeta(new LineCurve(new GraphLine(bbox.PointAt(1, 1, 0), bbox.PointAt(1, 1, 1))), CurveKind.InnerEdge, pear.Meta));
                }

                // When Rhino cannot mesh the box, for example when it is degenerate,
                // CreateSimpleBoxMesh builds the faces by hand. A box that collapses to a single
                // point gets no mesh at all.
                Mesh mesh = Mesh.CreateFromBox(pear.Item, 1, 1, 1) ?? CreateSimpleBoxMesh(pear.Item);
                if (mesh is not null)
                {
                    _meshes.Add(MeshFromMeta(mesh, FaceKind.PlanarNatural, pear.Meta, false));
                }

                _clip.Union(bbox.BoundingBox);
            }
        }

        public void AddBoxes(IEnumerable<Pear<Box>> pears)
        {
            foreach (var box in pears)
                AddBox(box);
        }

        /// <summary>
        /// Builds a pair of opposite quads for each pair of non-singleton intervals, so a flat box
        /// still gets faces. It relies on GetCorners listing four corners at minimum Z and then
        /// four at maximum Z. For example, with only Z singleton, only the XY pair is added, as two
        /// coincident quads.
        /// </summary>
        private static Mesh CreateSimpleBoxMesh(Box box)
        {
            Interval intX = box.X;
            Interval intY = box.Y;
            Interval intZ = box.Z;

            if (intX.IsSingleton && intY.IsSingleton && intZ.IsSingleton)
                return null;

            Point3d[] corners = box.GetCorners();
            Mesh mesh = new Mesh();

            if (!intX.IsSingleton && !intY.IsSingleton)
            {
                // Each pair adds its own eight vertices and does not share corners, so every face
                // indexes from where the vertex list stood before that pair.
                int firstVertex = mesh.Vertices.Count;

                mesh.Vertices.AddVertices([corners[0], corners[3], corners[2], corners[1]]);
                mesh.Faces.AddFace(firstVertex + 0, firstVertex + 1, firstVertex + 2, firstVertex + 3);

                mesh.Vertices.AddVertices([corners[4], corners[5], corners[6], corners[7]]);
                mesh.Faces.AddFace(firstVertex + 4, firstVertex + 5, firstVertex + 6, firstVertex + 7);
            }

            if (!intY.IsSingleton && !intZ.IsSingleton)
            {
                int firstVertex = mesh.Vertices.Count;

                mesh.Vertices.AddVertices([corners[0], corners[4], corners[7], corners[3]]);
                mesh.Faces.AddFace(firstVertex + 0, firstVertex + 1, firstVertex + 2, firstVertex + 3);

                mesh.Vertices.AddVertices([corners[1], corners[2], corners[6], corners[5]]);
                mesh.Faces.AddFace(firstVertex + 4, firstVertex + 5, firstVertex + 6, firstVertex + 7);
            }

            if (!intX.IsSingleton && !intZ.IsSingleton)
            {
                int firstVertex = mesh.Vertices.Count;

                mesh.Vertices.AddVertices([corners[0], corners[1], corners[5], corners[4]]);
                mesh.Faces.AddFace(firstVertex + 0, firstVertex + 1, firstVertex + 2, firstVertex + 3);

                mesh.Vertices.AddVertices([corners[2], corners[3], corners[7], corners[6]]);
                mesh.Faces.AddFace(firstVertex + 4, firstVertex + 5, firstVertex + 6, firstVertex + 7);
            }

            // Normals are rebuilt after all faces exist so the shading is consistent.
            mesh.RebuildNormals();

            return mesh;
        }

        /// <summary>
        /// A tube with both radii exactly zero is drawn as its axis line alone. Otherwise its
        /// wireframe curves are drawn, plus a curved mesh when its area is above 1e-16. Either way,
        /// the clip grows by the tube's bounding box.
        /// </summary>
        public void AddTube(Pear<Tube> pear)
        {
            if (pear is null)
                return;
            if (_hideRules && Rules.DoesHide(pear.Meta))
                return;

            lock (_lock)
            {
                Tube brep = pear.Item;
                // This is an exact comparison with zero, so a tiny but nonzero radius still goes
                // down the wireframe and mesh path.
                if (brep.Radius1.Equals(0.0) && brep.Radius2.Equals(0.0))
                {
                    // Add a line segment.
                    GraphLine axis = brep.Axis;
                    if (axis.IsValid)
                        _curves.Add(CurveFromMeta(new LineCurve(axis), CurveKind.InnerEdge, pear.Meta));
                    _clip.Union(brep.BoundingBox);
                    return;
                }

                // Add edges.
                var iso = brep.ToWireframe(true, false);
                foreach (Curve edge in iso)
                {
                    // Invalid wireframe curves are skipped one by one, and the rest of the
                    // wireframe is still added.
                    if (edge.IsValid)
                        _curves.Add(CurveFromMeta(edge, CurveKind.InnerEdge, pear.Meta));
                }

                if (brep.Area > 1e-16)
                    _meshes.Add(MeshFromMeta(brep.ToMesh(90, 1, 1), FaceKind.CurvedNatural, pear.Meta, false));

                _clip.Union(brep.BoundingBox);
            }
        }

        public void AddTubes(IEnumerable<Pear<Tube>> pears)
        {
            foreach (var circle in pears)
                AddTube(circle);
        }

        /// <summary>
        /// The equator circle is drawn only for a nonzero radius. The sphere mesh is always added,
        /// with 60 by 30 divisions, and is classed as curved.
        /// </summary>
        public void AddSphere(Pear<Sphere> pear)
        {
            if (pear is null)
                return;
            if (_hideRules && Rules.DoesHide(pear.Meta))
                return;

            lock (_lock)
            {
                Sphere sphere = pear.Item;
                if (sphere.Radius != 0)
                {
                    _curves.Add(CurveFromMeta(new ArcCurve(new Circle(sphere.EquatorialPlane, sphere.Radius)), CurveKind.InnerEdge, pear.Meta));
                }
                _meshes.Add(MeshFromMeta(Mesh.CreateFromSphere(pear.Item, 60, 30), FaceKind.CurvedNatural, pear.Meta, false));
                _clip.Union(sphere.BoundingBox);
            }
        }

        public void AddSpheres(IEnumerable<Pear<Sphere>> pears)
        {
            foreach (var shape in pears)
                AddSphere(shape);
        }

        /// <summary>
        /// Adds the face meshes before the edges, all inside one lock. The two helpers take no lock
        /// of their own and rely on this one.
        /// </summary>
        public void AddBrep(Pear<Brep> pear)
        {
            if (pear is null)
                return;
            if (_hideRules && Rules.DoesHide(pear.Meta))
                return;

            lock (_lock)
            {
                Brep brep = pear.Item;
                AddBrepMeshesThreadSafe(pear);
                AddBrepEdgesThreadSafe(pear);
                
                _clip.Union(brep.GetBoundingBox(false));
            }
        }
        
        private void AddBrepMeshesThreadSafe(Pear<Brep> pear)
        {
            Brep brep = pear.Item;
            
            // Its return value is not kept. The loop below reads each face's mesh through GetMesh,
            // preferring Preview and falling back to Any, and skips faces that have neither.
            brep.ToMeshSafe(MeshingParameters.FastRenderMesh, MeshType.Preview);
            
            for (int i = 0; i < brep.Faces.Count; i++)
            {
                BrepFace face = brep.Faces[i];
                Mesh mesh = face.GetMesh(MeshType.Preview) ?? face.GetMesh(MeshType.Any);

                if (mesh is not null)
                {
                    FaceKind kind;
                    // An untrimmed face (IsSurface) is classed as natural and a trimmed one as
                    // trimmed; each is then split into planar or curved.
                    if (face.IsSurface)
                        kind = face.IsPlanar() ? FaceKind.PlanarNatural : FaceKind.CurvedNatural;
                    else
                        kind = face.IsPlanar() ? FaceKind.PlanarTrimmed : FaceKind.CurvedTrimmed;
                    
                    _meshes.Add(MeshFromMeta(mesh, kind, pear.Meta, false));
                }
            }
        }
        
        private void AddBrepEdgesThreadSafe(Pear<Brep> pear)
        {
            Brep brep = pear.Item;
            
            for (int i = 0; i < brep.Edges.Count; i++)
            {
                BrepEdge edge = brep.Edges[i];
                if (edge is not null)
                {
                    CurveKind kind;
                    // Classification is by the number of adjacent faces. One face gives a naked
                    // edge and two give an inner edge, each marked as a trim when IsTrimmedEdge
                    // says so. Any other count is non-manifold, including three faces and zero
                    // faces or a null result.
                    switch ((edge.AdjacentFaces() ?? []).Length)
                    {
                        case 1:
                            kind = IsTrimmedEdge(edge) ? CurveKind.NakedTrim : CurveKind.NakedEdge;
                            break;
                        case 2:
                            kind = IsTrimmedEdge(edge) ? CurveKind.InnerTrim : CurveKind.InnerEdge;
                            break;
                        default:
                            kind = CurveKind.NonManifold;
                            break;
                    }
                    
                    // Stores a duplicate of the edge curve, so the cached curve does not depend on
                    // the brep's own edge.
                    _curves.Add(CurveFromMeta(edge.DuplicateCurve(), kind, pear.Meta));
                }
            }
        }

        public void AddBreps(IEnumerable<Pear<Brep>> pears)
        {
            foreach (var pear in pears)
                AddBrep(pear);
        }

        /// <summary>
        /// An edge counts as trimmed when any of its trims is not iso along one of the four sides
        /// of the surface domain. For example, a trim with IsoStatus None, or one that is iso in X
        /// or Y inside the domain, makes the edge trimmed.
        /// </summary>
        private static bool IsTrimmedEdge(BrepEdge edge)
        {
            foreach (int trimIndex in edge.TrimIndices())
            {
                IsoStatus iso = edge.Brep.Trims[trimIndex].IsoStatus;

                if (iso is not IsoStatus.West and
                           not IsoStatus.East and
                           not IsoStatus.South and
                           not IsoStatus.North)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Pulls three separate edge sets from the SubD, classed as naked edges, inner edges and
        /// inner trims. It then adds one curved mesh built from the whole SubD and grows the clip
        /// by the SubD's fast bounding box.
        /// </summary>
        public void AddSubD(Pear<SubD> pear)
        {
            if (pear is null)
                return;
            if (_hideRules && Rules.DoesHide(pear.Meta))
                return;

            lock (_lock)
            {
                SubD subd = pear.Item;
                Curve[] naked = subd.DuplicateEdgeCurves(true, false, false, false, false, false);
                Curve[] control = subd.DuplicateEdgeCurves(false, true, true, false, false, false);
                Curve[] inner = subd.DuplicateEdgeCurves(false, true, false, false, true, false);

                // A set may come back null or empty, and in either case it adds nothing.
                if (!naked.IsNullOrEmpty())
                {
                    foreach (Curve curve in naked)
                    {
                        _curves.Add(CurveFromMeta(curve, CurveKind.NakedEdge, pear.Meta));
                    }
                }

                if (!control.IsNullOrEmpty())
                {
                    foreach (Curve curve in control)
                    {
                        _curves.Add(CurveFromMeta(curve, CurveKind.InnerEdge, pear.Meta));
                    }
                }

                if (!inner.IsNullOrEmpty())
                {
                    foreach (Curve curve in inner)
                    {
                        _curves.Add(CurveFromMeta(curve, CurveKind.InnerTrim, pear.Meta));
                    }
                }

                _meshes.Add(MeshFromMeta(Mesh.CreateFromSubD(pear.Item), FaceKind.CurvedNatural, pear.Meta, false));
                _clip.Union(subd.GetBoundingBox(false));
            }
        }

        public void AddSubDs(IEnumerable<Pear<SubD>> pears)
        {
            foreach (var pear in pears)
                AddSubD(pear);
        }

        public void AddSurface(Pear<Surface> pear)
        {
            if (pear is null)
                return;
            if (_hideRules && Rules.DoesHide(pear.Meta))
                return;

            lock (_lock)
            {
                Surface surf = pear.Item;
                // IsoCurve(0, ...) fixes the second parameter at either end of its domain, and
                // IsoCurve(1, ...) fixes the first parameter. This gives the four boundary curves
                // of an untrimmed surface.
                Curve curveLEnd = surf.IsoCurve(0, surf.Domain(1).T1);
                Curve curveLStart = surf.IsoCurve(0, surf.Domain(1).T0);
                Curve curveLMax = surf.IsoCurve(1, surf.Domain(0).T1);
                Curve curveLMin = surf.IsoCurve(1, surf.Domain(0).T0);

                // Ignore tiny creases at the start and end of isolines.
                // These tend to show up when the surface is closed i.e. cylinder.
                const double epsilon = 1e-06;

                // U and V do not map to X and Y coordinates.
                // U is actually along the Y axis and V is along the X axis.

                if (surf.IsClosed(0))
                {
                    // When the surface is closed in direction 0, both ends of that domain meet
                    // along one seam, so only one of the two curves is drawn, as an inner edge.
                    // When it is open, both are drawn as naked edges.
                    if (curveLMax.GetLength() > epsilon)
                        _curves.Add(CurveFromMeta(curveLMax, CurveKind.InnerEdge, pear.Meta));
                }
                else
                {
                    if (curveLMax.GetLength() > epsilon)
                        _curves.Add(CurveFromMeta(curveLMax, CurveKind.NakedEdge, pear.Meta));
                    if (curveLMin.GetLength() > epsilon)
                        _curves.Add(CurveFromMeta(curveLMin, CurveKind.NakedEdge, pear.Meta));
                }
                // The same seam rule applies in direction 1: a closed direction draws curveLEnd
                // once as an inner edge, while an open one draws both end curves as naked edges.
                if (surf.IsClosed(1))
                {
                    if (curveLEnd.GetLength() > epsilon)
                        _curves.Add(CurveFromMeta(curveLEnd, CurveKind.InnerEdge, pear.Meta));
                }
                else
                {
                    if (curveLEnd.GetLength() > epsilon)
                        _curves.Add(CurveFromMeta(curveLEnd, CurveKind.NakedEdge, pear.Meta));

                    if (curveLStart.GetLength() > epsilon)
                        _curves.Add(CurveFromMeta(curveLStart, CurveKind.NakedEdge, pear.Meta));
                }

                // A single mesh covers the whole surface, classed as planar or curved by IsPlanar.
                Mesh m = surf.ToMeshSafe(MeshingParameters.FastRenderMesh);
                if (surf.IsPlanar())
                    _meshes.Add(MeshFromMeta(m, FaceKind.PlanarNatural, pear.Meta, false));
                else
                    _meshes.Add(MeshFromMeta(m, FaceKind.CurvedNatural, pear.Meta, false));

                _clip.Union(surf.GetBoundingBox(false));
            }
        }

        public void AddSurfaces(IEnumerable<Pear<Surface>> surfaces)
        {
            // Each surface takes the lock on its own, so surfaces added from other threads may
            // interleave with these.
            foreach (var pear in surfaces)
                AddSurface(pear);
        }

        #endregion
    }
}
