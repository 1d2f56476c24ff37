/*
 * Collects the display geometry of one document object for one solution into six typed lists and
 * folds their extent into a single clipping box, then hands everything to a PreviewCache through
 * ToCache. Each Add method first drops empty, invalid or rule-hidden input, then converts it to a
 * Display record under a lock that all adders share, so several threads can fill one bag at once.
 * Compound shapes (boxes, tubes, spheres, breps, SubDs, surfaces) are split into edge curves
 * tagged with a CurveKind plus shaded meshes tagged with a FaceKind. Tint rules are applied while
 * converting, through the PointFromMeta, VectorFromMeta, CurveFromMeta and MeshFromMeta helpers.
 * ToCache copies the lists without taking the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Data;
using Grasshopper.Data.Meta;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.Types.Graphs;
using Grasshopper.Types.Shapes;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Runtime;
using MetaData = Grasshopper.Data.Meta.MetaData;
using MetaDataExtensions = Grasshopper.Data.Meta.MetaDataExtensions;
using StandardNames = Grasshopper.Data.Meta.StandardNames;

namespace Grasshopper.Preview
{
  /// <summary>
  /// Gathers per-kind lists that the many Add overloads append to under _lock. The constructor
  /// fixes the rule flags once, so the behaviour chosen for Rules cannot change afterwards.
  /// </summary>
  public sealed class PreviewBag
  {
    /// <summary>
    /// Starts as BoundingBox.Empty and is grown by Union for every accepted item, ending as the box
    /// around everything added. It is not readonly because BoundingBox is a struct whose Union
    /// mutates the field in place.
    /// </summary>
    BoundingBox _clip;
    readonly IDocumentObject _object;
    readonly SolutionId _solution;
    /// <summary>
    /// Cached flags let each Add skip calling into Rules when no tint rule, or no hide or show
    /// rule, exists. Both stay false when rules is null, which also keeps Rules from being
    /// dereferenced.
    /// </summary>
    readonly bool _tintRules;
    readonly bool _hideRules;
    /// <summary>
    /// Guards all six lists and _clip. Add methods hold it around both the list append and the
    /// bounds union, so the two stay consistent.
    /// </summary>
    readonly object _lock = new object();

    readonly List<DisplayPoint> _points = new List<DisplayPoint>();
    readonly List<DisplayVector> _vectors = new List<DisplayVector>();
    readonly List<DisplayPlane> _planes = new List<DisplayPlane>();
    readonly List<DisplayCurve> _curves = new List<DisplayCurve>();
    readonly List<DisplayText> _texts = new List<DisplayText>();
    readonly List<DisplayMesh> _meshes = new List<DisplayMesh>();

    /// <summary>
    /// obj must not be null, while rules may be null, which means nothing is hidden or tinted.
    /// </summary>
    public PreviewBag(IDocumentObject obj, SolutionId solution, PreviewRules rules)
    {
      _object = obj ?? throw new ArgumentNullException(nameof(obj));
      _solution = solution;
      _clip = BoundingBox.Empty;

      Rules = rules;

      if (Rules is null)
      {
        _hideRules = false;
        _tintRules = false;
        return;
      }

      // Show rules also set this flag, because Rules.Hides is the only visibility query the Add
      // methods make.
      _hideRules = rules.ContainsHideRules || rules.ContainsShowRules;
      _tintRules = rules.ContainsTintRules;
    }

    /// <summary>
    /// Each list with no items becomes null rather than an empty array, so the cache gets null for
    /// any kind that received nothing. Points go through DisplayPointSet.Create, and the other
    /// kinds are copied to arrays.
    /// </summary>
    public PreviewCache ToCache()
    {
      DisplayPointSet points = null;
      if (_points.Count > 0)
        points = DisplayPointSet.Create(_points);

      DisplayVector[] vectors = null;
      if (_vectors.Count > 0)
        vectors = _vectors.ToArray();

      DisplayPlane[] planes = null;
      if (_planes.Count > 0)
        planes = _planes.ToArray();

      DisplayCurve[] lines = null;
      if (_curves != null && _curves.Count > 0)
        lines = _curves.ToArray();

      DisplayText[] texts = null;
      if (_texts != null && _texts.Count > 0)
        texts = _texts.ToArray();

      DisplayMesh[] meshes = null;
      if (_meshes.Count > 0)
        meshes = _meshes.ToArray();

      return PreviewCache.Create(_object, _solution, _clip, points, vectors, planes, lines, texts, meshes);
    }

    public PreviewRules Rules
    {
      get;
    }

    /// <summary>
    /// Builds attributes only when the metadata has entries. Later steps overwrite earlier ones, so
    /// a matching tint rule replaces an explicit colour entry as the fill colour.
    /// </summary>
    DisplayPoint PointFromMeta(Point3d point, MetaData meta)
    {
      var result = new DisplayPoint(point);
      if (meta.IsNullOrEmpty())
        return result;

      var attrs = new DisplayPointAttributes();

      // The radius is stored as a diameter after clipping to 0..10000: a radius of 3.5 gives
      // Diameter 7, and a radius of 20000 gives 20000. The int lookup is tried only when no double
      // is found.
      if (meta.Get(StandardNames.Display.Radius, out double radius))
        attrs.Diameter = 2f * (float)radius.Clip(0.0, 10000.0);
      else if (meta.Get(StandardNames.Display.Radius, out int iradius))
        attrs.Diameter = 2 * iradius.Clip(0, 10000);

      // Same rule for the secondary size, reusing the radius variable from above.
      if (meta.Get(StandardNames.Display.RadiusSecondary, out radius))
        attrs.SecondarySize = 2f * (float)radius.Clip(0.0, 10000.0);
      else if (meta.Get(StandardNames.Display.RadiusSecondary, out int iradius))
        attrs.SecondarySize = 2 * iradius.Clip(0, 10000);

      // The symbol entry can carry both a style and a rotation. A zero angle leaves
      // RotationRadians unset instead of setting it to 0.
      var symMetaValue = meta[StandardNames.Display.Symbol];
      if (StandardNames.Display.ParsePointSymbolMetaValue(symMetaValue.InternalData, out var pointStyle, out var angle))
      {
        attrs.PointStyle = pointStyle;
        if (!angle.Equals(0.0))
          attrs.RotationRadians = (float)angle;
      }

      // A separate angle entry adds to any rotation from the symbol. A symbol angle of 0.5 plus an
      // angle entry of 0.25 gives RotationRadians 0.75.
      var angMetaValue = meta[StandardNames.Display.SymbolAngle];
      if (StandardNames.Display.ParsePointAngleMetaValue(angMetaValue.InternalData, out var symbolAngle))
      {
        if (attrs.RotationRadians.HasValue)
          attrs.RotationRadians += (float)symbolAngle;
        else
          attrs.RotationRadians = (float)symbolAngle;
      }

      // Check for custom color metadata (Colour or Color)
      if (meta.Get(StandardNames.Display.Colour, StandardNames.Display.Color, out Eto.Drawing.Color rgb))
        attrs.FillColor = rgb.ToGdi();

      // Apply preview rules (tinting)
      if (_tintRules && Rules.Tints(meta, out Eto.Drawing.Color tint))
        attrs.FillColor = tint.ToGdi();

      return result.WithAttributes(attrs);

    }


    /// <summary>
    /// Empty pears, invalid points and hidden points are rejected before the lock is taken, so the
    /// rule check runs outside it.
    /// </summary>
    public void AddPoint(Pear<Point3d> point)
    {
      if (point.IsEmpty) return;
      if (!point.Item.IsValid) return;
      if (_hideRules && Rules.Hides(point.Meta)) return;

      lock (_lock)
      {
        _clip.Union(point.Item);
        _points.Add(PointFromMeta(point.Item, point.Meta));
      }
    }
    /// <summary>
    /// Each element goes through AddPoint, which takes the lock once per point.
    /// </summary>
    public void AddPoints(IEnumerable<Pear<Point3d>> points)
    {

      foreach (var p in points)
        AddPoint(p);
    }

    /// <summary>
    /// Uses the same filters as the 3D overload. The point is lifted with To3d before it joins the
    /// bounds and is converted.
    /// </summary>
    public void AddPoint(Pear<Point2d> point)
    {
      if (point.IsEmpty) return;
      if (!point.Item.IsValid) return;
      if (_hideRules && Rules.Hides(point.Meta)) return;

      lock (_lock)
      {
        var pt3d = point.Item.To3d();
        var _ = pt3d.X;
        var __ = pt3d.Y;

        _clip.Union(pt3d);

        var data = point.Meta;

        // A 2D point always ends up with a symbol entry of 4. When the metadata lacks a symbol, the
        // entry is added to it, so its other entries are passed on.
        if (data.IsNullOrEmpty())
          data = MetaData.Empty.Add(StandardNames.Display.Symbol, 4);
        else if (!data.ContainsName(StandardNames.Display.Symbol))
          data = data.Add(StandardNames.Display.Symbol, 4);

        _points.Add(PointFromMeta(pt3d, data));
      }
    }
    public void AddPoints(IEnumerable<Pear<Point2d>> points)
    {

      foreach (var p in points)
        AddPoint(p);
    }


    /// <summary>
    /// The metadata goes into the DisplayVector unchanged. Only a matching tint rule replaces its
    /// colour, and HasColour is set alongside it.
    /// </summary>
    DisplayVector VectorFromMeta(Line axis, MetaData meta)
    {
      var result = new DisplayVector(axis, meta);

      if (_tintRules && Rules.Tints(meta, out var tint))
      {
        result.Colour = tint.ToGdi();
        result.HasColour = true;
      }

      return result;
    }

    /// <summary>
    /// Unlike the other Add methods, this one checks the hide rule before the empty check.
    /// </summary>
    public void AddVector(Pear<Vector3d> pear)
    {
      if (_hideRules && Rules.Hides(pear.Meta))
        return;

      if (pear.IsEmpty || pear.Meta is null)
        return;

      // A vector is kept only when its metadata holds an Anchor point. Without metadata or without
      // an anchor it is dropped.
      if (!pear.Meta.Get(StandardNames.Display.Anchor, out Point3d ptAnch))
        return;

      // The line runs from the anchor along the vector: anchor (1,0,0) with vector (0,2,0) gives a
      // line ending at (1,2,0).
      var line = new Line(ptAnch, pear.Item);

      lock (_lock)
      {
        _clip.Union(line.BoundingBox);
        _vectors.Add(VectorFromMeta(line, pear.Meta));
      }
    }

    public void AddVectors(IEnumerable<Pear<Vector3d>> pears)
    {

      foreach (var p in pears)
        AddVector(p);
    }

    /// <summary>
    /// Ready-made vectors skip the hide and tint rules and are appended as one batch under a single
    /// lock.
    /// </summary>
    public void AddVectors(IEnumerable<DisplayVector> vectors)
    {
      lock (_lock)
        _vectors.AddRange(vectors);
    }

    public void AddPlane(Plane plane)
      => AddPlane(new Pear<Plane>(plane));

    /// <summary>
    /// Planes get no validity or hide check. Only the origin, not any extent of the plane, widens
    /// _clip.
    /// </summary>
    public void AddPlane(Pear<Plane> pear)
    {
      if (pear.IsEmpty)
        return;

      lock (_lock)
      {
        var plane = pear.Item;
        _planes.Add(new DisplayPlane(plane, pear.Meta));
        _clip.Union(plane.Origin);
      }
    }

    /// <summary>
    /// Converts to DisplayPlanes with null metadata and adds them as one batch.
    /// </summary>
    public void AddPlanes(Plane[] planes)
      => AddPlanes(planes.Convert(p => new DisplayPlane(p, null)));

    public void AddPlanes(IEnumerable<Pear<Plane>> pears)
    {

      foreach (var p in pears)
        AddPlane(p);
    }

    /// <summary>
    /// Every origin joins the bounds first, then the whole array is appended in one call, all under
    /// one lock.
    /// </summary>
    public void AddPlanes(DisplayPlane[] planes)
    {
      lock (_lock)
      {
        foreach (var p in planes)
          _clip.Union(p.Plane.Origin);

        _planes.AddRange(planes);
      }
    }

    // Add Graph support
    public void AddGraph(Pear<Graph> graph)
    {
      if (graph.IsEmpty) return;
      if (_hideRules && Rules.Hides(graph.Meta)) return;

      lock (_lock)
      {
        var g = graph.Item;
        // The bounds come from the node set alone.
        _clip.Union(g.Nodes.Bounds);

        // Each node point goes through PointFromMeta with that node's own attributes, so tint
        // rules see node data rather than graph.Meta.
        foreach (var (n, data) in g.Nodes.ForwardsWithAttributes)
        {
          var dp = PointFromMeta(n.Location, data);
          _points.Add(dp);
        }

        // Each edge becomes a LineCurve of kind Curve carrying the edge's attributes. It is built
        // directly as a DisplayCurve, without CurveFromMeta.
        foreach (var (edge, data) in g.Edges.EdgeLines(g.Nodes))
        {
          var curve = new LineCurve(edge);
          var dc = new DisplayCurve(curve, CurveKind.Curve, data);
          _curves.Add(dc);
        }
      }
    }

    public void AddGraphs(IEnumerable<Pear<Graph>> graphs)
    {

      foreach (var g in graphs)
        AddGraph(g);
    }

    /// <summary>
    /// Applies the same tint override as VectorFromMeta, here to a curve of the given kind.
    /// </summary>
    DisplayCurve CurveFromMeta(Curve curve, CurveKind kind, MetaData meta)
    {
      var result = new DisplayCurve(curve, kind, meta);

      if (_tintRules && Rules.Tints(meta, out var tint))
      {
        result.Colour = tint.ToGdi();
        result.HasColour = true;
      }

      return result;
    }

    static bool AddCurveInterior(Curve boundary, MetaData meta)
    {
      if (meta is null)
        return false;

      if (!meta.TryGet<Eto.Drawing.Color>(StandardNames.Display.Diffuse, out var diffuse))
        return false;

      if (!boundary.IsClosed)
        return false;

      if (!boundary.IsPlanar())
        return false;

      if (!boundary.TryGetPolyline(out var poly))
        poly = boundary.ToPolyline(boundary.SpanCount * 24, 6, 0.17453292519943295, double.MaxValue, 0.0, 100.0, -1.0, -1.0, true).ToPolyline();

      if (poly is null)
        return false;

      var mesh = Mesh.CreateFromClosedPolyline(poly);
      if (mesh is null)
        return false;

      if (mesh.Normals.Count == 0)
        mesh.Normals.ComputeNormals();

      mesh.VertexColors.CreateMonotoneMesh(diffuse.ToGdi());
      return true;
    }

    /// <summary>
    /// Each shape overload runs the empty, validity and hide checks and then converts its input to
    /// a Curve. Lines become LineCurve; polylines, rectangles and triangles become PolylineCurve;
    /// circles and arcs become ArcCurve. All of them end in AddCurve(DisplayCurve).
    /// </summary>
    public void AddCurve(Pear<Line> pear)
    {
      if (pear.IsEmpty) return;
      if (!pear.Item.IsValid) return;
      if (_hideRules && Rules.Hides(pear.Meta)) return;

      AddCurve(CurveFromMeta(new LineCurve(pear.Item), CurveKind.Curve, pear.Meta));
    }

    public void AddCurve(Pear<Polyline> pear)
    {
      if (pear.IsEmpty) return;
      if (!pear.Item.IsValid) return;
      if (_hideRules && Rules.Hides(pear.Meta)) return;

      AddCurve(CurveFromMeta(new PolylineCurve(pear.Item), CurveKind.Curve, pear.Meta));
    }

    public void AddCurve(Pear<Rectangle3d> pear)
    {
      if (pear.IsEmpty) return;
      if (!pear.Item.IsValid) return;
      if (_hideRules && Rules.Hides(pear.Meta)) return;

      AddCurve(CurveFromMeta(new PolylineCurve(pear.Item.ToPolyline()), CurveKind.Curve, pear.Meta));
    }

    public void AddCurve(Pear<Triangle> pear)
    {
      if (pear.IsEmpty) return;
      if (!pear.Item.IsValid) return;
      if (_hideRules && Rules.Hides(pear.Meta)) return;

      AddCurve(CurveFromMeta(new PolylineCurve(pear.Item.ToPolyline()), CurveKind.Curve, pear.Meta));
    }

    public void AddCurve(Pear<Circle> pear)
    {
      if (pear.IsEmpty) return;
      if (!pear.Item.IsValid) return;
      if (_hideRules && Rules.Hides(pear.Meta)) return;

      AddCurve(CurveFromMeta(new ArcCurve(pear.Item), CurveKind.Curve, pear.Meta));
    }

    public void AddCurve(Pear<Arc> pear)
    {
      if (pear.IsEmpty) return;
      if (!pear.Item.IsValid) return;
      if (_hideRules && Rules.Hides(pear.Meta)) return;

      AddCurve(CurveFromMeta(new ArcCurve(pear.Item), CurveKind.Curve, pear.Meta));
    }


    /// <summary>
    /// The input curve object itself is handed to CurveFromMeta.
    /// </summary>
    public void AddCurve(Pear<Curve> pear)
    {
      if (pear.IsEmpty) return;
      if (!pear.Item.IsValid) return;
      if (_hideRules && Rules.Hides(pear.Meta)) return;

      AddCurve(CurveFromMeta(pear.Item, CurveKind.Curve, pear.Meta));
    }

    /// <summary>
    /// This is the common sink, and it applies no rules itself, so callers needing hide or tint
    /// handling must do that first. GetBoundingBox(false) requests the fast box rather than the
    /// accurate one.
    /// </summary>
    public void AddCurve(DisplayCurve curve)
    {
      lock (_lock)
      {
        _curves.Add(curve);
        _clip.Union(curve.Curve.GetBoundingBox(false));
      }
    }

    /// <summary>
    /// Each AddCurves overload loops over its singular counterpart, taking the lock once per item.
    /// </summary>
    public void AddCurves(IEnumerable<Pear<Line>> pears)
    {

      foreach (var p in pears)
        AddCurve(p);
    }
    public void AddCurves(IEnumerable<Pear<Polyline>> pears)
    {

      foreach (var p in pears)
        AddCurve(p);
    }
    public void AddCurves(IEnumerable<Pear<Rectangle3d>> pears)
    {

      foreach (var p in pears)
        AddCurve(p);
    }
    public void AddCurves(IEnumerable<Pear<Triangle>> pears)
    {

      foreach (var p in pears)
        AddCurve(p);
    }
    public void AddCurves(IEnumerable<Pear<Circle>> pears)
    {

      foreach (var p in pears)
        AddCurve(p);
    }
    public void AddCurves(IEnumerable<Pear<Arc>> pears)
    {

      foreach (var p in pears)
        AddCurve(p);

    }
    public void AddCurves(IEnumerable<Pear<Curve>> pears)
    {

      foreach (var p in pears)
        AddCurve(p);
    }

    // Add text (Text3d)
    public void AddText(Pear<Text3d> pear)
    {
      // Text that is null, empty or whitespace is dropped. A Text3d joins the bounds through its
      // BoundingBox.
      if (pear.IsEmpty) return;
      if (string.IsNullOrWhiteSpace(pear.Item.Text)) return;
      if (_hideRules && Rules.Hides(pear.Meta)) return;

      lock (_lock)
      {
        _texts.Add(new DisplayText(pear.Item, pear.Meta));
        _clip.Union(pear.Item.BoundingBox);
      }
    }

    public void AddTexts(IEnumerable<Pear<Text3d>> pears)
    {

      foreach (var p in pears)
        AddText(p);
    }

    // Add TextDot
    public void AddText(Pear<TextDot> pear)
    {
      // Uses the same filters as the Text3d overload, but only the dot's Point joins _clip.
      if (pear.IsEmpty) return;
      if (string.IsNullOrWhiteSpace(pear.Item.Text)) return;
      if (_hideRules && Rules.Hides(pear.Meta)) return;

      lock (_lock)
      {
        _texts.Add(new DisplayText(pear.Item, pear.Meta));
        _clip.Union(pear.Item.Point);
      }
    }

    public void AddTexts(IEnumerable<Pear<TextDot>> pears)
    {

      foreach (var p in pears)
        AddText(p);
    }

    /// <summary>
    /// Fits a plane to all vertices. If the fit succeeds and every vertex lies within 0.001 of the
    /// plane, the mesh is PlanarNatural; a vertex 0.002 off the plane makes it CurvedNatural. A
    /// failed fit also gives CurvedNatural.
    /// </summary>
    static FaceKind MeshKind(Mesh m)
    {
      var vertices = m.Vertices.ToPoint3dArray();
      if (Plane.FitPlaneToPoints(vertices, out var plane) != PlaneFitResult.Failure)
      {
        foreach (var v in vertices)
        {
          if (Math.Abs(plane.DistanceTo(v)) > 0.001)
            return FaceKind.CurvedNatural;
        }

        return FaceKind.PlanarNatural;
      }

      return FaceKind.CurvedNatural;
    }

    /// <summary>
    /// Applies the same tint override as CurveFromMeta, here to a mesh of the given face kind.
    /// </summary>
    DisplayMesh MeshFromMeta(Mesh mesh, FaceKind kind, MetaData meta)
    {
      var result = new DisplayMesh(mesh, kind, meta);

      if (_tintRules && Rules.Tints(meta, out var tint))
      {
        result.Colour = tint.ToGdi();
        result.HasColour = true;
      }

      return result;
    }

    /// <summary>
    /// There is no validity check here, and the plane fit in MeshKind runs while the lock is held.
    /// </summary>
    public void AddMesh(Pear<Mesh> mesh)
    {
      if (mesh.IsEmpty) return;
      if (_hideRules && Rules.Hides(mesh.Meta)) return;

      lock (_lock)
      {
        var dm = MeshFromMeta(mesh.Item, MeshKind(mesh.Item), mesh.Meta);
        _meshes.Add(dm);
        _clip.Union(mesh.Item.GetBoundingBox(false));
      }
    }

    public void AddMeshes(IEnumerable<Pear<Mesh>> meshes)
    {

      foreach (var m in meshes)
        AddMesh(m);
    }

    internal static Mesh MergeMeshes(params Mesh[] meshes)
    {
      return new Mesh();
    }

    /// <summary>
    /// Draws the twelve box edges as InnerEdge lines grouped by axis, then adds a shaded mesh. An
    /// axis whose interval has zero length contributes none of its four lines, so a flat box shows
    /// only its rectangle outline and a box with no extent shows no edges.
    /// </summary>
    public void AddBox(Pear<Box> pear)
    {
      if (pear.IsEmpty)
        return;

      if (_hideRules && Rules.Hides(pear.Meta))
        return;

      lock (_lock)
      {
        if (!pear.IsEmpty)
        {
          var box = pear.Item;
          if (box.X.Length != 0)
          {
            // PointAt takes unit parameters, where 0 and 1 pick the ends of each interval. These
            // four lines run along X at the four Y and Z corner combinations.
            _curves.Add(CurveFromMeta(new LineCurve(new Line(box.PointAt(0.0, 0.0, 0.0), box.PointAt(1.0, 0.0, 0.0))), CurveKind.InnerEdge, pear.Meta));
            _curves.Add(CurveFromMeta(new LineCurve(new Line(box.PointAt(0.0, 0.0, 1.0), box.PointAt(1.0, 0.0, 1.0))), CurveKind.InnerEdge, pear.Meta));
            _curves.Add(CurveFromMeta(new LineCurve(new Line(box.PointAt(0.0, 1.0, 0.0), box.PointAt(1.0, 1.0, 0.0))), CurveKind.InnerEdge, pear.Meta));
            _curves.Add(CurveFromMeta(new LineCurve(new Line(box.PointAt(0.0, 1.0, 1.0), box.PointAt(1.0, 1.0, 1.0))), CurveKind.InnerEdge, pear.Meta));
          }

          if (box.Y.Length != 0)
          {
            _curves.Add(CurveFromMeta(new LineCurve(new Line(box.PointAt(0.0, 0.0, 0.0), box.PointAt(0.0, 1.0, 0.0))), CurveKind.InnerEdge, pear.Meta));
            _curves.Add(CurveFromMeta(new LineCurve(new Line(box.PointAt(0.0, 0.0, 1.0), box.PointAt(0.0, 1.0, 1.0))), CurveKind.InnerEdge, pear.Meta));
            _curves.Add(CurveFromMeta(new LineCurve(new Line(box.PointAt(1.0, 0.0, 0.0), box.PointAt(1.0, 1.0, 0.0))), CurveKind.InnerEdge, pear.Meta));
            _curves.Add(CurveFromMeta(new LineCurve(new Line(box.PointAt(1.0, 0.0, 1.0), box.PointAt(1.0, 1.0, 1.0))), CurveKind.InnerEdge, pear.Meta));
          }

          if (box.Z.Length != 0)
          {
            _curves.Add(CurveFromMeta(new LineCurve(new Line(box.PointAt(0.0, 0.0, 0.0), box.PointAt(0.0, 0.0, 1.0))), CurveKind.InnerEdge, pear.Meta));
            _curves.Add(CurveFromMeta(new LineCurve(new Line(box.PointAt(0.0, 1.0, 0.0), box.PointAt(0.0, 1.0, 1.0))), CurveKind.InnerEdge, pear.Meta));
            _curves.Add(CurveFromMeta(new LineCurve(new Line(box.PointAt(1.0, 0.0, 0.0), box.PointAt(1.0, 0.0, 1.0))), CurveKind.InnerEdge, pear.Meta));
            _curves.Add(CurveFromMeta(new LineCurve(new Line(box.PointAt(1.0, 1.0, 0.0), box.PointAt(1.0, 1.0, 1.0))), CurveKind.InnerEdge, pear.Meta));
          }

          // CreateFromBox makes one face per side. The fallback builds faces only for sides that
          // are not flat. All box meshes are tagged PlanarNatural.
          var mesh = Mesh.CreateFromBox(pear.Item, 1, 1, 1);
          if (mesh is null)
          {
            // Fallback: create a simple box mesh if standard method fails
            mesh = CreateSimpleBoxMesh(pear.Item);
          }
          if (mesh is not null)
          {
            _meshes.Add(MeshFromMeta(mesh, FaceKind.PlanarNatural, pear.Meta));
          }
          // The bounds are added even when no mesh was produced.
          _clip.Union(box.BoundingBox);
        }
      }
    }

    public void AddBoxes(IEnumerable<Pear<Box>> pears)
    {

      foreach (var p in pears)
        AddBox(p);
    }

    // Create a simple box mesh from corner points as a fallback
    static Mesh CreateSimpleBoxMesh(Box box)
    {
      // Each quad gets its own four vertices instead of sharing corners, so every vertex normal
      // comes from a single face.
      var xInterval = box.X;
      var yInterval = box.Y;
      var zInterval = box.Z;

      // The result is null only when all three intervals are singletons. With exactly one
      // non-singleton interval no face pair qualifies, so the method returns a mesh without faces.
      if (xInterval.IsSingleton && yInterval.IsSingleton && zInterval.IsSingleton)
        return null; // Degenerate point, not a valid box

      // Corners 0 to 3 lie on the lower Z side and 4 to 7 on the upper side, which the face
      // groupings below rely on.
      var corners = box.GetCorners();
      var mesh = new Mesh();

      // Create faces only for non-degenerate dimensions
      // Bottom face (z min) - needs x and y intervals
      if (!xInterval.IsSingleton && !yInterval.IsSingleton)
      {
        // idxStart is the vertex count before appending, so the face indexes exactly the four
        // vertices just added.
        var idxStart = mesh.Vertices.Count;
        mesh.Vertices.AddVertices(new[] {
          corners[0], corners[3], corners[2], corners[1]
        });
        // The corners are listed in the reverse order of the top face, so the two faces wind
        // oppositely.
        mesh.Faces.AddFace(idxStart, idxStart + 1, idxStart + 2, idxStart + 3);
      }

      // Top face (z max) - needs x and y intervals
      if (!xInterval.IsSingleton && !yInterval.IsSingleton)
      {
        var idxStart = mesh.Vertices.Count;
        mesh.Vertices.AddVertices(new[] {
          corners[4], corners[5], corners[6], corners[7]
        });
        mesh.Faces.AddFace(idxStart, idxStart + 1, idxStart + 2, idxStart + 3);
      }

      // Left face (x min) - needs y and z intervals
      if (!yInterval.IsSingleton && !zInterval.IsSingleton)
      {
        var idxStart = mesh.Vertices.Count;
        mesh.Vertices.AddVertices(new[] {
          corners[0], corners[4], corners[7], corners[3]
        });
        mesh.Faces.AddFace(idxStart, idxStart + 1, idxStart + 2, idxStart + 3);
      }

      // Right face (x max) - needs y and z intervals
      if (!yInterval.IsSingleton && !zInterval.IsSingleton)
      {
        var idxStart = mesh.Vertices.Count;
        mesh.Vertices.AddVertices(new[] {
          corners[1], corners[2], corners[6], corners[5]
        });
        mesh.Faces.AddFace(idxStart, idxStart + 1, idxStart + 2, idxStart + 3);
      }

      // Front face (y min) - needs x and z intervals
      if (!xInterval.IsSingleton && !zInterval.IsSingleton)
      {
        var idxStart = mesh.Vertices.Count;
        mesh.Vertices.AddVertices(new[] {
          corners[0], corners[1], corners[5], corners[4]
        });
        mesh.Faces.AddFace(idxStart, idxStart + 1, idxStart + 2, idxStart + 3);
      }

      // Back face (y max) - needs x and z intervals
      if (!xInterval.IsSingleton && !zInterval.IsSingleton)
      {
        var idxStart = mesh.Vertices.Count;
        mesh.Vertices.AddVertices(new[] {
          corners[2], corners[3], corners[7], corners[6]
        });
        mesh.Faces.AddFace(idxStart, idxStart + 1, idxStart + 2, idxStart + 3);
      }

      // Normals are computed once, after all faces exist.
      mesh.RebuildNormals();
      return mesh;
    }

    /// <summary>
    /// Wireframe curves that fail IsValid are dropped. The shaded mesh is made only when both radii
    /// exceed 1e-16, so a tube with a zero radius at either end shows only its wireframe.
    /// </summary>
    public void AddTube(Pear<Tube> pear)
    {
      if (pear.IsEmpty)
        return;

      if (_hideRules && Rules.Hides(pear.Meta))
        return;

      lock (_lock)
      {
        if (!pear.IsEmpty)
        {
          var tube = pear.Item;
          foreach (var curve in tube.ToWireframe(true, false))
            if (curve.IsValid)
              _curves.Add(CurveFromMeta(curve, CurveKind.InnerEdge, pear.Meta));

          if (tube.Radius1 > 1e-16 && tube.Radius2 > 1e-16)
            _meshes.Add(MeshFromMeta(tube.ToMesh(90, 1, 1), FaceKind.CurvedNatural, pear.Meta));

          _clip.Union(tube.BoundingBox);
        }
      }
    }

    public void AddTubes(IEnumerable<Pear<Tube>> pears)
    {

      foreach (var p in pears)
        AddTube(p);
    }

    /// <summary>
    /// A zero radius skips the equator circle, but a mesh is still requested from CreateFromSphere
    /// with 60 and 30 divisions.
    /// </summary>
    public void AddSphere(Pear<Sphere> pear)
    {
      if (pear.IsEmpty)
        return;

      if (_hideRules && Rules.Hides(pear.Meta))
        return;

      lock (_lock)
      {
        if (!pear.IsEmpty)
        {
          var sphere = pear.Item;
          if (sphere.Radius != 0.0)
            _curves.Add(CurveFromMeta(new ArcCurve(new Circle(sphere.EquatorialPlane, sphere.Radius)), CurveKind.InnerEdge, pear.Meta));

          _meshes.Add(MeshFromMeta(Mesh.CreateFromSphere(pear.Item, 60, 30), FaceKind.CurvedNatural, pear.Meta));
          _clip.Union(sphere.BoundingBox);
        }
      }
    }

    public void AddSpheres(IEnumerable<Pear<Sphere>> pears)
    {

      foreach (var p in pears)
        AddSphere(p);
    }

    /// <summary>
    /// Face meshes are added before edges, both under _lock, and the bounds use the fast box.
    /// </summary>
    public void AddBrep(Pear<Brep> pear)
    {
      if (pear.IsEmpty)
        return;

      if (_hideRules && Rules.Hides(pear.Meta))
        return;

      lock (_lock)
      {
        var brep = pear.Item;
        
        AddBrepMeshesThreadSafe(pear);
        
        AddBrepEdgesThreadSafe(pear);
        
        _clip.Union(brep.GetBoundingBox(false));
      }
    }

    // Adds the face meshes of a brep, creating them under a lock on the brep when missing
    private void AddBrepMeshesThreadSafe(Pear<Brep> pear)
    {
      // The brep itself is the lock object for creating meshes, and the meshes are cached on its
      // faces through SetMesh, so bags sharing a brep mesh it only once. Only face 0 is probed to
      // decide whether meshing is needed.
      var brep = pear.Item;
      
      if (brep.Faces[0].GetMesh(MeshType.Preview) == null)
      {
        // Double-checked locking to eliminate data race
        lock (brep)
        {
          // Check again inside the lock in case another thread already created the mesh
          if (brep.Faces[0].GetMesh(MeshType.Preview) == null)
          {
            var meshes = Mesh.CreateFromBrep(brep, MeshingParameters.FastRenderMesh);
            // If meshing fails or returns a count that differs from the face count, nothing is
            // cached and the method returns without adding any face mesh. This keeps meshes
            // aligned with their faces by index.
            if (meshes is null || meshes.Length != brep.Faces.Count)
              return;

            for (int i = 0; i < meshes.Length; i++)
              brep.Faces[i].SetMesh(MeshType.Preview, meshes[i]);
          }
        }
      }

      for (int i = 0; i < brep.Faces.Count; i++)
      {
        var face = brep.Faces[i];
        // A face with no preview mesh falls back to any mesh it carries. Faces with neither are
        // skipped.
        var mesh = face.GetMesh(MeshType.Preview) ?? face.GetMesh(MeshType.Any);
        if (mesh is not null)
        {
          FaceKind kind;
          // IsSurface means the face is untrimmed (natural), and IsPlanar picks planar or curved,
          // so a trimmed flat face is PlanarTrimmed.
          if (face.IsSurface)
          {
            if (face.IsPlanar())
              kind = FaceKind.PlanarNatural;
            else
              kind = FaceKind.CurvedNatural;
          }
          else
          {
            if (face.IsPlanar())
              kind = FaceKind.PlanarTrimmed;
            else
              kind = FaceKind.CurvedTrimmed;
          }

          _meshes.Add(MeshFromMeta(mesh, kind, pear.Meta));
        }
      }
    }

    // Adds the edges of a brep, classified by adjacency and trimming
    private void AddBrepEdgesThreadSafe(Pear<Brep> pear)
    {
      var brep = pear.Item;
      
      // The number of adjacent faces sets the category: one face is naked, two is inner, and any
      // other count is non-manifold. IsTrimmedEdge then splits the naked and inner cases into trim
      // or edge.
      for (int i = 0; i < brep.Edges.Count; i++)
      {
        CurveKind kind;
        var edge = brep.Edges[i];
        switch (edge.AdjacentFaces().Length)
        {
          case 1:
            if (IsTrimmedEdge(edge))
              kind = CurveKind.NakedTrim;
            else
              kind = CurveKind.NakedEdge;

            break;

          case 2:
            if (IsTrimmedEdge(edge))
              kind = CurveKind.InnerTrim;
            else
              kind = CurveKind.InnerEdge;

            break;

          default:
            kind = CurveKind.NonManifold;
            break;
        }

        // DuplicateCurve gives each DisplayCurve its own copy of the edge curve.
        _curves.Add(CurveFromMeta(edge.DuplicateCurve(), kind, pear.Meta));
      }
    }

    public void AddBreps(IEnumerable<Pear<Brep>> pears)
    {

      foreach (var p in pears)
        AddBrep(p);
    }

    /// <summary>
    /// An edge counts as trimmed once any of its trims has an iso status other than West, South,
    /// East or North. An edge whose trims all lie on those sides, or that has no trims, is not
    /// trimmed.
    /// </summary>
    static bool IsTrimmedEdge(BrepEdge edge)
    {
      var indices = edge.TrimIndices();
      foreach (var index in indices)
      {
        var status = edge.Brep.Trims[index].IsoStatus;
        if (status == IsoStatus.West || status == IsoStatus.South || status == IsoStatus.East || status == IsoStatus.North)
          continue;

        return true;
      }

      return false;
    }

    /// <summary>
    /// Edges are classified by face count only, with no trim distinction. Edges whose NURBS
    /// conversion is null are skipped, and the shaded mesh comes from CreateFromSubD at level 3.
    /// </summary>
    public void AddSubD(Pear<SubD> pear)
    {
      if (pear.IsEmpty)
        return;

      if (_hideRules && Rules.Hides(pear.Meta))
        return;

      lock (_lock)
      {
        var subd = pear.Item;

        // this is essence AddBrepEdges
        foreach (var edge in subd.Edges)
        {
          CurveKind kind;
          switch (edge.FaceCount)
          {
            case 1:
              kind = CurveKind.NakedEdge;
              break;

            case 2:
              kind = CurveKind.InnerEdge;
              break;

            default:
              kind = CurveKind.NonManifold;
              break;
          }

          if (edge.ToNurbsCurve(false) is not null)
            _curves.Add(CurveFromMeta(edge.ToNurbsCurve(false), kind, pear.Meta));
        }

        // lower res mesh for display
        _meshes.Add(MeshFromMeta(Mesh.CreateFromSubD(pear.Item, 3), FaceKind.CurvedNatural, pear.Meta));
        _clip.Union(subd.GetBoundingBox(false));
      }
    }

    public void AddSubDs(IEnumerable<Pear<SubD>> pears)
    {

      foreach (var p in pears)
        AddSubD(p);
    }

    public void AddSurface(Pear<Surface> pear)
    {
      if (pear.IsEmpty)
        return;

      if (_hideRules && Rules.Hides(pear.Meta))
        return;

      lock (_lock)
      {
        var surface = pear.Item;

        // IsoCurve(0, v) varies along the first direction at a fixed second parameter, so s and n
        // sit at the two ends of the second domain, and e and w at the two ends of the first.
        var s = surface.IsoCurve(0, surface.Domain(1).T1);
        var n = surface.IsoCurve(0, surface.Domain(1).T0);
        var e = surface.IsoCurve(1, surface.Domain(0).T1);
        var w = surface.IsoCurve(1, surface.Domain(0).T0);

        // When the surface is closed in the first direction, e and w lie on the same seam, so only
        // e is drawn, as an inner edge. Otherwise both are naked boundary edges. Curves of length
        // 1e-6 or less are skipped either way.
        if (surface.IsClosed(0))
        {
          if (e.GetLength() > 1e-6)
            _curves.Add(CurveFromMeta(e, CurveKind.InnerEdge, pear.Meta));
        }
        else
        {
          if (e.GetLength() > 1e-6)
            _curves.Add(CurveFromMeta(e, CurveKind.NakedEdge, pear.Meta));

          if (w.GetLength() > 1e-6)
            _curves.Add(CurveFromMeta(w, CurveKind.NakedEdge, pear.Meta));
        }

        // The same rule applies to s and n in the second direction.
        if (surface.IsClosed(1))
        {
          if (s.GetLength() > 1e-6)
            _curves.Add(CurveFromMeta(s, CurveKind.InnerEdge, pear.Meta));
        }
        else
        {
          if (s.GetLength() > 1e-6)
            _curves.Add(CurveFromMeta(s, CurveKind.NakedEdge, pear.Meta));

          if (n.GetLength() > 1e-6)
            _curves.Add(CurveFromMeta(n, CurveKind.NakedEdge, pear.Meta));
        }

        // A plain surface has no trims, so its mesh is always tagged Natural, planar or curved
        // according to IsPlanar.
        var tmp = Mesh.CreateFromSurface(surface, MeshingParameters.FastRenderMesh);
        if (surface.IsPlanar())
          _meshes.Add(MeshFromMeta(tmp, FaceKind.PlanarNatural, pear.Meta));
        else
          _meshes.Add(MeshFromMeta(tmp, FaceKind.CurvedNatural, pear.Meta));

        _clip.Union(surface.GetBoundingBox(false));
      }
    }

    public void AddSurfaces(IEnumerable<Pear<Surface>> surfaces)
    {

      foreach (var s in surfaces)
        AddSurface(s);
    }
  }
}
