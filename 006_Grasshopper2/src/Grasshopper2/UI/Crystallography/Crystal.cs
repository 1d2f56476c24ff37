using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Eto.Drawing;
using Eto.Forms;

using Grasshopper2.Display;
using Grasshopper2.Geometry.SpatialTree;
using Grasshopper2.Parallel;

using GrasshopperIO;

using Rhino.Display;
using Rhino.FileIO;
using Rhino.Geometry;

using Grasshopper2.Extensions;
using Collections = Rhino.Collections;
using System.Threading;

namespace Grasshopper2.UI.Crystallography
{
  /// <summary>
  /// Stores any crystal type.
  /// </summary>
  public class Crystal : PreviewShape
  {
    /// <summary>
    /// One lock guards both the cache lookup and the load, so each name is read from disk at most
    /// once even with concurrent callers.
    /// </summary>
    private static readonly object _loadedCrystalLock = new();
    private static readonly Dictionary<string, Crystal> _loadedCrystals = new();

    private readonly CrystalEdge[] _edges;
    private readonly CrystalFace[] _faces;

    public Crystal(
      string name,
      string info,
      IEnumerable<CrystalEdge> edges,
      IEnumerable<CrystalFace> facets) :
      this(
        name,
        info,
        edges.ToArray(),
        facets.ToArray())
    { }

    // Does not validate or clone input arrays!
    private Crystal(
      string name,
      string info,
      CrystalEdge[] edges,
      CrystalFace[] facets) :
      base(ComputeBoundingbox(edges))
    {
      Name = name;
      Info = info;
      _edges = edges ?? throw new ArgumentNullException(nameof(edges));
      _faces = facets ?? throw new ArgumentNullException(nameof(facets));

      // sort faces by their elevation
      SortFaces(_faces);
    }

    /// <summary>
    /// Derives the preview bounds from edge endpoints alone. With no edges the box stays empty.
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
    /// Faces are sorted by elevation, with the elevations as keys. Render draws in array order, so
    /// this order decides how faces overlap.
    /// </summary>
    private static void SortFaces(CrystalFace[] faces)
    {
      var elevations = new double[faces.Length];

      for (var i = 0; i < faces.Length; i++)
      {
        elevations[i] = faces[i].Elevation;
      }

      Array.Sort(elevations, faces);
    }

    /// <summary>
    /// Gets all resource crystal names.
    /// </summary>
    public static IEnumerable<string> CrystalNames
    {
      // An unreadable resource folder is logged and gives an empty sequence rather than an
      // exception.
      get
      {
        string[] addresses;

        try
        { addresses = Directory.GetFiles(Folders.ResourceFolder(ResourceFolder.Crystals), "*.3dm"); }
        catch (Exception e)
        {
          Diagnostics.Logger.Add(e);
          yield break;
        }

        foreach (var address in addresses)
        { yield return Path.GetFileNameWithoutExtension(address); }
      }
    }

    /// <summary>
    /// Loads a named crystal from the application folder and caches the result for future calls.
    /// </summary>
    public static Crystal? TryLoadCrystal(string name)
    {
      lock (_loadedCrystalLock)
      {
        // Failed loads are not cached, so a later call tries the file again.
        if (_loadedCrystals.TryGetValue(name, out var crystal))
        { return crystal; }

        try
        {
          crystal = LoadCrystal(name);
          _loadedCrystals.Add(name, crystal);
          return crystal;
        }
        catch (Exception e)
        {
          Diagnostics.Logger.Add(e, "Crystal load");
          return null;
        }
      }
    }

    /// <summary>
    /// Loads a named crystal from the application folder.
    /// </summary>
    private static Crystal LoadCrystal(string name)
    { return LoadFromFile(Folders.ResourceFolder(ResourceFolder.Crystals) + name + ".3dm"); }

    /// <summary>
    /// Loads a crystal from a 3dm file at the specified path.
    /// </summary>
    /// <remarks>This method expects the file to contain exactly one object, which must be a Brep
    /// representing the crystal geometry. An exception is thrown if the file does not meet these requirements.</remarks>
    /// <param name="filePath">The path to the 3dm file containing the crystal data. Must not be null or empty.</param>
    /// <exception cref="InvalidDataException">Thrown if the specified file does not contain exactly one object or if the object is not a Brep.</exception>
    public static Crystal LoadFromFile(string filePath)
    {
      // The filter reads only Brep objects, so files with other geometry besides the Brep still
      // pass the single-object check.
      File3dm file = File3dm.Read(filePath, File3dm.TableTypeFilter.ViewList | File3dm.TableTypeFilter.ObjectTable, File3dm.ObjectTypeFilter.Brep);

      if (file.Objects.Count != 1)
      { throw new InvalidDataException("Crystals can only be loaded from 3dm files with a single Brep."); }

      var name = Path.GetFileNameWithoutExtension(filePath);
      var description = file.Notes.Notes;

      // Exactly one object exists here, so the loop body runs once and always returns or throws.
      foreach (File3dmObject obj in file.Objects)
      {
        if (obj.Geometry is Brep brep)
        { return LoadFromBrep(name, description, brep); }
        else
        { throw new InvalidDataException("Object in crystal file is not a Brep."); }
      }

      throw new InvalidDataException("Crystal file did not contain any Breps.");
    }

    public static Crystal LoadFromBrep(string name, string description, Brep brep)
    {
      ValidateBrep(brep); // Validate the Brep passed, just to be safe

      CrystalEdge[] edges = ConvertBrepEdgesToCrystalEdges(brep);
      CrystalFace[] faces = ConvertBrepFacesToCrystalFaces(brep);

      return new Crystal(name, description, edges, faces);
    }

    private static void ValidateBrep(Brep brep)
    {
      if (brep == null)
        throw new ArgumentNullException(nameof(brep));
      // Closed, planar, single-loop faces and linear edges are what allow each face to be treated
      // as one flat polygon.
      if (!brep.IsSolid)
        throw new ArgumentException("Brep must be closed.");

      foreach (var face in brep.Faces)
      {
        if (!face.IsPlanar(0.01))
          throw new ArgumentException("Brep faces must be planar.");
      }

      foreach (var face in brep.Faces)
      {
        if (face.Loops.Count != 1)
          throw new ArgumentException("Brep faces may contain only a single loop.");
      }

      foreach (var e in brep.Edges)
      {
        if (!e.IsLinear(0.01))
          throw new ArgumentException("Brep edges must be linear.");
      }
    }

    private static CrystalEdge[] ConvertBrepEdgesToCrystalEdges(Brep brep)
    {
      var edges = new CrystalEdge[brep.Edges.Count];
      var i = 0;

      foreach (var edge in brep.Edges)
      {
        int[] adjacentFaces = edge.AdjacentFaces();
        // Solidity already implies manifold edges; this check guards the face-index lookups below.
        if (adjacentFaces.Length != 2)
          throw new ArgumentException("Each edge must have exactly two adjacent faces.");

        var face0 = brep.Faces[adjacentFaces[0]];
        var face1 = brep.Faces[adjacentFaces[1]];

        // Normals are sampled at domain midpoints, which is enough because faces are planar.
        Vector3d normal0 = face0.NormalAt(face0.Domain(0).Mid, face0.Domain(1).Mid);
        Vector3d normal1 = face1.NormalAt(face1.Domain(0).Mid, face1.Domain(1).Mid);

        edges[i++] = new CrystalEdge(
          edge.PointAtStart,
          edge.PointAtEnd,
          normal0,
          normal1);
      }

      return edges;
    }

    private static CrystalFace[] ConvertBrepFacesToCrystalFaces(Brep brep)
    {
      var faces = new CrystalFace[brep.Faces.Count];
      var i = 0;

      foreach (var face in brep.Faces)
      {
        var u = face.Domain(0).Mid;
        var v = face.Domain(1).Mid;

        Vector3d normal = face.NormalAt(u, v);
        Polyline polyline = BrepLoopToPolyline(face.OuterLoop);
        // The polyline centre becomes the face centre that is passed on to CrystalFace.
        Locus[] points = polyline.ToArray().ToCoordinateArray().ToSpatialVectorArray();
        faces[i++] = new CrystalFace(polyline.CenterPoint(), normal, points);
      }

      return faces;
    }

    private static Polyline BrepLoopToPolyline(BrepLoop loop)
    {
      Curve curve = loop.To3dCurve();

      var polyline = new Polyline();
      var tMin = curve.Domain.Min;
      var tMax = curve.Domain.Max;

      // Kinks in the loop curve become the polygon corners. Points are added only at
      // discontinuities, so the domain end is picked up only when the curve reports it as one.
      while (curve.GetNextDiscontinuity(Continuity.C1_locus_continuous, tMin, tMax, out var tCurr))
      {
        tMin = tCurr;
        polyline.Add(curve.PointAt(tCurr));
      }

      // Drops corners closer than 0.02, which would otherwise create near-degenerate segments.
      polyline.CollapseShortSegments(0.02);

      //We exclude the last point of a closed loop, since it's already in the list (identical to first)
      if (polyline.IsClosed) { polyline.RemoveAt(0); }

      return polyline;
    }

    /// <summary>
    /// Gets the user-readable name of this crystal.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Gets the user-readable information / notes of this crystal.
    /// </summary>
    public string Info { get; }

    /// <summary>
    /// Gets the number of edges this crystal stores.
    /// </summary>
    public int EdgeCount => _edges.Length;

    /// <summary>
    /// Gets the number of faces this crystal stores.
    /// </summary>
    public int FaceCount => _faces.Length;

    /// <summary>
    /// Enumerates crystal edges.
    /// </summary>
    public IEnumerable<CrystalEdge> Edges
    {
      get
      {
        for (var i = 0; i < _edges.Length; i++)
        { yield return _edges[i]; }
      }
    }

    /// <summary>
    /// Enumerates crystal faces.
    /// </summary>
    public IEnumerable<CrystalFace> Faces
    {
      get
      {
        for (var i = 0; i < _faces.Length; i++)
        { yield return _faces[i]; }
      }
    }

    /// <summary>
    /// Three- and four-point faces use the corner-point builders; larger faces are closed and made
    /// planar. Faces that fail are skipped, which may leave the join open.
    /// </summary>
    public Brep ToBrep()
    {
      var breps = new List<Brep>(_faces.Length);

      foreach (var face in _faces)
      {
        var polyline = new Polyline();

        foreach (var p in face.Points)
        { polyline.Add(p.X, p.Y, p.Z); }

        Brep brep = null;
        if (polyline.Count == 3)
        {
          brep = Brep.CreateFromCornerPoints(polyline[0], polyline[1], polyline[2], 0.001);
        }
        else if (polyline.Count == 4)
        {
          brep = Brep.CreateFromCornerPoints(polyline[0], polyline[1], polyline[2], polyline[3], 0.001);
        }
        else
        {
          // CreatePlanarBreps needs a closed curve, so the first point is appended again.
          polyline.Add(polyline[0]);
          Brep[] planarbreps = Brep.CreatePlanarBreps(new PolylineCurve(polyline), 0.001);
          if (planarbreps is not null && planarbreps.Length > 0)
            brep = planarbreps[0];
        }

        if (brep is not null)
          breps.Add(brep);
      }

      // Only the first joined piece is returned. If the faces do not join fully, the rest of the
      // geometry is lost.
      Brep[] joinedbreps = Brep.JoinBreps(breps, 0.001);

      if (joinedbreps is null || joinedbreps.Length == 0)
      {
        throw new InvalidOperationException("Crystal cannot be converted into a brep.");
      }
      return joinedbreps[0];
    }

    /// <summary>
    /// Creates a new crystal from this one by applying a transformation.
    /// </summary>
    public Crystal Transform(Transform transform)
    {
      // The identity shortcut returns this same instance rather than a copy.
      if (transform.IsIdentity)
      { return this; }

      var transEdgeProc = new TransformEdgeProcess(transform);
      var transFaceProc = new TransformFaceProcess(transform);

      var edges = transEdgeProc.Perform(_edges);
      var faces = transFaceProc.Perform(_faces);
      // The private constructor sorts faces again, because elevation may change under the
      // transform.
      return new Crystal(Name, Info, edges, faces);
    }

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

    /// <summary>
    /// Draws this crystal to a graphical context.
    /// </summary>
    public void Render(Graphics graphics, DisplayMaterial material, GuiseCurve visibleEdges, GuiseCurve hiddenEdges)
    {
      // The painter's order is back faces, back edges, front faces, front edges, then horizon
      // edges. Each later pass covers the earlier ones.
      DisplayMaterial backMaterial = material.Invert();

      // A fully transparent material skips the back geometry as well.
      if (material.Transparency < 1)
      {
        // Draw back faces
        for (var i = 0; i < _faces.Length; i++)
        {
          if (_faces[i].Visibility == CrystalVisibility.Back)
          { _faces[i].Render(graphics, backMaterial); }
        }
      }

      if (material.Transparency < 1)
      {
        // Draw back edges
        for (var i = 0; i < _edges.Length; i++)
        {
          if (_edges[i].Visibility == CrystalVisibility.Back)
          { _edges[i].Render(graphics, hiddenEdges); }
        }
      }

      // Draw front faces
      for (var i = 0; i < _faces.Length; i++)
      {
        if (_faces[i].Visibility == CrystalVisibility.Front)
        { _faces[i].Render(graphics, material); }
      }

      // Draw front edges
      for (var i = 0; i < _edges.Length; i++)
      {
        if (_edges[i].Visibility == CrystalVisibility.Front)
        { _edges[i].Render(graphics, visibleEdges); }
      }

      // Horizon edges are the silhouette, drawn at double stroke. The widened pen only affects
      // this local copy.
      visibleEdges = visibleEdges.WithStroke(visibleEdges.Stroke * 2.0f);

      // Draw horizon edges
      for (var i = 0; i < _edges.Length; i++)
      {
        if (_edges[i].Visibility == CrystalVisibility.Silhouette)
        { _edges[i].Render(graphics, visibleEdges); }
      }
    }

    /// <summary>
    /// Name and Info are not written, so crystals read back have null Name and Info.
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

      // Stored face order is not relied on; elevation order is rebuilt on load.
      SortFaces(_faces);
    }
  }
}
