/*
 * Builds a faceted solid preview shape from a closed Brep with planar, single-loop faces and
 * straight edges, read from a .3dm file. Loading checks the Brep first. Each edge becomes a
 * CrystalEdge holding its two endpoints and the normals of its two adjacent faces. Each face
 * becomes a CrystalFace holding its centre, normal and outline points. Every constructor sorts
 * faces by Elevation. A lock-guarded static cache keyed by name means repeated TryLoadCrystal
 * calls return the same instance. Transform returns a new Crystal built by parallel per-item
 * processes, and Render draws faces and edges in separate passes grouped by visibility.
 */
using Grasshopper.Geometry.SpatialTree;
using GrasshopperIO;

namespace Grasshopper.UI.Preview;

public class Crystal : PreviewShape
{
  private readonly CrystalEdge[] _edges;
  /// <summary>
  /// Kept in ascending Elevation order; Render draws faces in this array order within each
  /// visibility pass.
  /// </summary>
  private readonly CrystalFace[] _faces;

  /// <summary>
  /// The sequences are copied into arrays here, so the new crystal does not depend on the caller's
  /// collections.
  /// </summary>
  public Crystal(string name, string info, IEnumerable<CrystalEdge> edges, IEnumerable<CrystalFace> facets)
    : this(name, info, edges.ToArray(), facets.ToArray()) { }

  /// <summary>
  /// The bounding box of all edge endpoints is passed to the base shape before the body runs.
  /// </summary>
  private Crystal(string name, string info, CrystalEdge[] edges, CrystalFace[] facets)
  : base(ComputeBoundingbox(edges))
  {
    Name = name;
    Info = info;
    _edges = edges ?? throw new ArgumentNullException(nameof(edges));
    _faces = facets ?? throw new ArgumentNullException(nameof(facets));

    SortFaces(_faces);
  }

  /// <summary>
  /// Starts from BoundingBox.Empty and grows by both endpoints of every edge, so an edge-less
  /// crystal keeps an empty box. Faces add nothing.
  /// </summary>
  private static BoundingBox ComputeBoundingbox(IEnumerable<CrystalEdge> edges)
  {
    var box = BoundingBox.Empty;

    foreach (var edge in edges)
    {
      box = BoundingBox.Union(box, edge.Point0);
      box = BoundingBox.Union(box, edge.Point1);
    }

    return box;
  }

  /// <summary>
  /// Array.Sort(keys, items) reorders faces in place to match their sorted keys. For example,
  /// elevations [3, 1, 2] move the faces at indices 1, 2, 0 to the front in that order.
  /// </summary>
  private static void SortFaces(CrystalFace[] faces)
  {
    var elevations = new double[faces.Length];
    for (var i = 0; i < faces.Length; i++)
      elevations[i] = faces[i].Elevation;
    Array.Sort(elevations, faces);
  }

  #region Static methods

  #region Crystal loading

  /// <summary>
  /// Guards _loadedCrystals. Failed loads are never stored, so a later call for the same name reads
  /// the file again.
  /// </summary>
  private static readonly object _loadedCrystalLock = new();
  private static readonly Dictionary<string, Crystal> _loadedCrystals = new();

  public static IEnumerable<string> CrystalNames
  {
    get
    {
      // The listing is captured before any yield because C# does not allow yield return inside a
      // try block that has a catch clause.
      string[] files;
      try
      {
        var dir = Folders.ResourceFolder(ResourceFolder.Crystals);
        files = Directory.GetFiles(dir, "*.3dm");
      }
      catch (Exception e)
      {
        // If the folder lookup or listing fails, the error is logged and the sequence is simply
        // empty.
        Diagnostics.Logger.Add(e);
        yield break;
      }

      foreach (var file in files)
        yield return Path.GetFileNameWithoutExtension(file);
    }
  }

  public static Crystal? TryLoadCrystal(string name)
  {
    // The whole load runs under the lock. Two callers asking for the same name therefore cannot
    // both load it, and Dictionary.Add cannot hit a duplicate key.
    lock (_loadedCrystalLock)
    {
      if (_loadedCrystals.TryGetValue(name, out var crystal))
        return crystal;

      try
      {
        crystal = LoadCrystal(name);
        _loadedCrystals.Add(name, crystal);
        return crystal;
      }
      catch (Exception e)
      {
        // Any load or validation failure is logged, and the caller gets null instead of an
        // exception.
        Diagnostics.Logger.Add(e, "Crystal load");
        return null;
      }
    }
  }

  private static Crystal LoadCrystal(string name)
  {
    var dir = Folders.ResourceFolder(ResourceFolder.Crystals);
    // The path is formed by plain string concatenation, with no separator added between folder and
    // name.
    return LoadFromFile(dir + name + ".3dm");
  }

  public static Crystal LoadFromFile(string filePath)
  {
    // Only the object table is read, filtered to Breps, and the result must contain exactly one
    // object.
    var metadata = Rhino.FileIO.File3dm.Read(filePath, Rhino.FileIO.File3dm.TableTypeFilter.ObjectTable, Rhino.FileIO.File3dm.ObjectTypeFilter.Brep);
    if (metadata.Objects.Count != 1) throw new InvalidDataException("Crystals can only be loaded from 3dm files with a single Brep.");

    var name = Path.GetFileNameWithoutExtension(filePath);
    // The document notes become the crystal's Info text.
    var description = metadata.Notes.Notes;

    // The first object either returns a crystal or throws. The final throw is reached only if the
    // object list is empty.
    foreach (var obj in metadata.Objects)
    {
      if (obj.Geometry is Brep brep) return LoadFromBrep(name, description, brep);
      throw new InvalidDataException("Object in crystal file is not a Brep.");
    }

    throw new InvalidDataException("Crystal file did not contain any Breps.");
  }

  public static Crystal LoadFromBrep(string name, string description, Brep brep)
  {
    ValidateBrep(brep);

    var edges = ConvertBrepEdgesToCrystalEdges(brep);
    var facets = ConvertBrepFacesToCrystalFaces(brep);

    return new Crystal(name, description, edges, facets);
  }

  /// <summary>
  /// Throws on the first rule broken: the Brep must be solid, every face planar within 0.01, every
  /// face a single loop, and every edge linear within 0.01. These rules let BrepLoopToPolyline
  /// recover each face outline from its corners alone.
  /// </summary>
  private static void ValidateBrep(Brep brep)
  {
    if (brep is null) throw new ArgumentNullException(nameof(brep));
    if (!brep.IsSolid) throw new ArgumentException("Brep must be closed.");

    foreach (var face in brep.Faces)
    {
      if (!face.IsPlanar(0.01)) throw new ArgumentException("Brep faces must be planar.");
    }

    foreach (var face in brep.Faces)
    {
      if (face.Loops.Count != 1) throw new ArgumentException("Brep faces may contain only a single loop.");
    }

    foreach (var edge in brep.Edges)
    {
      if (!edge.IsLinear(0.01)) throw new ArgumentException("Brep edges must be linear.");
    }
  }

  private static CrystalEdge[] ConvertBrepEdgesToCrystalEdges(Brep brep)
  {
    var edges = new CrystalEdge[brep.Edges.Count];
    var index = 0;

    foreach (var edge in brep.Edges)
    {
      var facids = edge.AdjacentFaces();
      // Each edge of a closed manifold Brep must border exactly two faces, because a CrystalEdge
      // stores one normal per side.
      if (facids.Length != 2) throw new ArgumentException("Each edge must have exactly two adjacent faces.");

      var face1 = brep.Faces[facids[0]];
      var face2 = brep.Faces[facids[1]];

      // Each face's normal is sampled at the midpoint of its parameter domain; on a planar face it
      // is the same everywhere.
      var normal1 = face1.NormalAt(face1.Domain(0).Mid, face1.Domain(1).Mid);
      var normal2 = face2.NormalAt(face2.Domain(0).Mid, face2.Domain(1).Mid);

      edges[index++] = new CrystalEdge
      (
        (Locus)edge.PointAtStart,
        (Locus)edge.PointAtEnd,
        (Locus)normal1,
        (Locus)normal2
      );
    }

    return edges;
  }

  private static CrystalFace[] ConvertBrepFacesToCrystalFaces(Brep brep)
  {
    var faces = new CrystalFace[brep.Faces.Count];
    var index = 0;

    foreach (var face in brep.Faces)
    {
      var X = face.Domain(0).Mid;
      var Y = face.Domain(1).Mid;

      var normal = face.NormalAt(X, Y);

      var polyline = BrepLoopToPolyline(face.OuterLoop);
      // The outline is converted into the spatial vector points that CrystalFace stores.
      var points = polyline.ToArray().ToCoordinateArray().ToSpatialVectorArray();

      faces[index++] = new CrystalFace((Locus)polyline.CenterPoint(), (Locus)normal, points);
    }

    return faces;
  }

  /// <summary>
  /// Walks the loop's 3D curve from the start of its domain, adding the point at each C1
  /// discontinuity found. Because the edges are straight, these points are the kinks between edges.
  /// Only discontinuity points are added, not the domain start itself.
  /// </summary>
  private static Polyline BrepLoopToPolyline(BrepLoop loop)
  {
    var curve = loop.To3dCurve();
    var polyline = new Polyline();

    var start = curve.Domain.Min;
    var end = curve.Domain.Max;

    while (curve.GetNextDiscontinuity(Continuity.C1_locus_continuous, start, end, out var next))
    {
      start = next;
      polyline.Add(curve.PointAt(next));
    }

    // Segments shorter than 0.02 are merged, so near-duplicate corners do not create sliver edges.
    polyline.CollapseShortSegments(0.02);

    // If the first and last points coincide, the first is dropped so each corner is stored once.
    // ToBrep closes the outline again when it needs to.
    if (polyline.IsClosed) polyline.RemoveAt(0);

    return polyline;
  }

  #endregion

  #endregion

  public string Name { get; }
  public string Info { get; }

  public int EdgeCount => _edges.Length;

  public int FaceCount => _faces.Length;

  /// <summary>
  /// Yields elements one by one, so callers get a sequence rather than the private array itself.
  /// </summary>
  public IEnumerable<CrystalEdge> Edges
  {
    get
    {
      for (var i = 0; i < _edges.Length; i++)
        yield return _edges[i];
    }
  }

  public IEnumerable<CrystalFace> Faces
  {
    get
    {
      for (var i = 0; i < _faces.Length; i++)
        yield return _faces[i];
    }
  }

  /// <summary>
  /// Rebuilds each face from its points. Faces with 3 or 4 points become corner-point surfaces, and
  /// larger ones become planar Breps from a closed polyline. Faces that fail to build are skipped.
  /// The pieces are joined at 0.001 tolerance, and only the first joined result is returned.
  /// </summary>
  public Brep ToBrep()
  {
    var breps = new List<Brep>(_faces.Length);

    foreach (var face in _faces)
    {
      var points = new Polyline();

      foreach (var spatial in face.Points)
        points.Add(spatial.X, spatial.Y, spatial.Z);

      Brep? brep = null;

      if (points.Count == 3)
      {
        brep = Brep.CreateFromCornerPoints(points[0], points[1], points[2], 0.001);
      }
      else if (points.Count == 4)
      {
        brep = Brep.CreateFromCornerPoints(points[0], points[1], points[2], points[3], 0.001);
      }
      else
      {
        // The stored outline has no repeated end point, so the first point is appended to close
        // the curve.
        points.Add(points[0]);
        var result = Brep.CreatePlanarBreps(new PolylineCurve(points), 0.001);
        if (result is not null && result.Length > 0) brep = result[0];
      }

      if (brep is not null) breps.Add(brep);
    }

    var joined = Brep.JoinBreps(breps, 0.001);
    if (joined is null || joined.Length == 0) throw new InvalidOperationException("Crystal cannot be converted into a brep.");

    return joined[0];
  }

  public Crystal Transform(Transform transform)
  {
    // An identity transform returns this same instance, with no copy made.
    if (transform.IsIdentity) return this;

    var edgy = new TransformEdgeProcess(transform);
    var facy = new TransformFaceProcess(transform);

    var edges = edgy.Perform(_edges);
    var facets = facy.Perform(_faces);

    // Name and Info carry over unchanged; only the geometry is transformed.
    return new Crystal(Name, Info, edges, facets);
  }

  // Render the crystal in 3d.
  public void Render(Graphics graphics, DisplayMaterial material, CurveSemblance visibleEdges, CurveSemblance hiddenEdges)
  {
    // Back faces are drawn with the inverted material so they read differently from front faces.
    var material2 = material.Invert();

    // Back faces and back edges are drawn only when Transparency is below 1.0. They are drawn
    // first so the front geometry drawn afterwards paints over them.
    if (material.Transparency < 1.0)
    {
      // Back faces
      for (var i = 0; i < _faces.Length; i++)
      {
        if (_faces[i].Visibility == CrystalVisibility.Back)
          _faces[i].Render(graphics, material2);
      }

      // Back edges
      if (material.Transparency < 1.0)
      {
        for (var i = 0; i < _edges.Length; i++)
        {
          if (_edges[i].Visibility == CrystalVisibility.Back)
            _edges[i].Render(graphics, hiddenEdges);
        }
      }
    }

    // Front faces
    for (var i = 0; i < _faces.Length; i++)
    {
      if (_faces[i].Visibility == CrystalVisibility.Front)
        _faces[i].Render(graphics, material);
    }

    // Front edges
    for (var i = 0; i < _edges.Length; i++)
    {
      if (_edges[i].Visibility == CrystalVisibility.Front)
        _edges[i].Render(graphics, visibleEdges);
    }

    // Neutral edges
    visibleEdges = visibleEdges.WithStroke(visibleEdges.Stroke * 2.0f);
    // Neutral edges are drawn last, at double stroke width; for example, a stroke of 2.0 becomes
    // 4.0. The widened semblance is a local copy only.
    for (var i = 0; i < _edges.Length; i++)
    {
      if (_edges[i].Visibility == CrystalVisibility.Neutral)
        _edges[i].Render(graphics, visibleEdges);
    }
  }

  /// <summary>
  /// The keys "Edges" and "Faces" must match those read by the IReader constructor.
  /// </summary>
  public override void Store(IWriter writer)
  {
    base.Store(writer);

    writer.StorableArray("Edges", Edges);
    writer.StorableArray("Faces", Faces);
  }

  public Crystal(IReader reader) : base(reader)
  {
    _edges = reader.StorableArray<CrystalEdge>("Edges");
    _faces = reader.StorableArray<CrystalFace>("Faces");

    // Stored data is re-sorted on read, so the Elevation order holds whatever order the file had.
    SortFaces(_faces);
  }

  /// <summary>
  /// Transforms each edge independently through CrystalEdge.Transform, so items can be processed in
  /// parallel.
  /// </summary>
  private class TransformEdgeProcess : ParallelProcess<CrystalEdge, CrystalEdge>
  {
    private readonly Transform _transform;

    public TransformEdgeProcess(Transform transform)
    {
      _transform = transform;
    }

    protected override CrystalEdge Process(CrystalEdge data, CancellationToken token)
    {
      return data.Transform(_transform);
    }
  }

  private class TransformFaceProcess : ParallelProcess<CrystalFace, CrystalFace>
  {
    private readonly Transform _transform;

    public TransformFaceProcess(Transform transform)
    {
      _transform = transform;
    }

    protected override CrystalFace Process(CrystalFace data, CancellationToken token)
    {
      return data.Transform(_transform);
    }
  }
}
