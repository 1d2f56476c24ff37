/*
 * Links edges and faces of a SubD to a Brep converted from it. The constructor converts the SubD
 * and registers the requested edge ids. It maps each id to the Brep edges lying along it, then
 * splits Brep edges at SubD vertices where needed and maps again on the split copy, so
 * `_brepEdges` and `Brep` agree before any lookup. Chain orders an edge's Brep pieces into a path,
 * and the face lookups build their two-way tables on first call.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Types.Assistants;
using Rhino.Geometry;

namespace SurfaceComponents.Freeform;

internal sealed class SubDEdgeProxy
{
  /// <summary>
  /// Keyed by SubD edge id; the value lists Brep edge indices and is null only between registration
  /// in the constructor and the first Map.
  /// </summary>
  private readonly System.Collections.Generic.Dictionary<uint, int[]>   _brepEdges = new System.Collections.Generic.Dictionary<uint, int[]>();
  private readonly Rhino.Geometry.SubD                                  _subd;
  private readonly bool                                                 _splitEveryEdge;
  /// <summary>
  /// Both face tables stay null until ResolveFaces builds them.
  /// </summary>
  private System.Collections.Generic.Dictionary<int, int[]>?            _subdFacesOfBrepFace;
  private System.Collections.Generic.Dictionary<int, int[]>?            _brepFacesOfSubDFace;

  public SubDEdgeProxy(Rhino.Geometry.SubD subd, System.Collections.Generic.IEnumerable<int> requestedEdgeIds, bool splitEveryEdge)
  {
    this._subd          = subd;
    this._splitEveryEdge = splitEveryEdge;
    this._subd.UpdateSurfaceMeshCache(true);
    this.Brep = Grasshopper2.Types.Assistants.SubDSurfaceAssistant.RiskyButCachedBrepConversion(this._subd);
    
    // A null conversion ends construction here, leaving every edge lookup empty.
    if (this.Brep is null)
      return;

    var requested = new System.Collections.Generic.List<Rhino.Geometry.SubDEdge>();
    foreach (var requestedId in requestedEdgeIds)
    {
      // Negative and repeated ids are skipped; the null placeholder added below is what makes a
      // repeat detectable.
      if (requestedId < 0 || this._brepEdges.ContainsKey((System.UInt32)requestedId))
        continue;
      var edge = this._subd.Edges.Find((System.UInt32)requestedId);
      if (edge is null)
        continue;
      this._brepEdges.Add(edge.Id, null);
      requested.Add(edge);
    }

    // Splitting adds Brep edges, so the first mapping no longer describes the split Brep and Map
    // must run again on it.
    this.Map(requested);
    if (this.SplitPartialRuns(requested))
      this.Map(requested);
  }

  public Rhino.Geometry.Brep? Brep { get; private set; }

  /// <summary>
  /// Returns an empty array for negative, unknown or unmapped ids.
  /// </summary>
  public int[] BrepEdgeIndices(int id)
  {
    return id >= 0 
           && this._brepEdges.TryGetValue((System.UInt32)id, out var indices) 
           && indices is not null
      ? indices
      : [ ];
  }

  /// <summary>
  /// Orders the pieces into a path starting at the SubD edge's start vertex. Each step takes the
  /// pending piece with an endpoint nearest the current point held in `tangent`, flags it reversed
  /// when its end is nearer, and moves the point to its far end. On equal distances a start beats
  /// an end, and the earlier pending piece wins.
  /// </summary>
  public Rhino.Geometry.BrepEdge[] Chain(int id, out bool[] reversed)
  {
    var indices = this.BrepEdgeIndices(id);
    var chain   = new Rhino.Geometry.BrepEdge[indices.Length];
    reversed = new System.Boolean[indices.Length];
    if (indices.Length == 0)
      return chain;
    var pending = new System.Collections.Generic.List<Rhino.Geometry.BrepEdge>(indices.Length);
    foreach (var e in indices)
      pending.Add(this.Brep.Edges[e]);
    Rhino.Geometry.Point3d tangent = this._subd.Edges.Find((UInt32)id).VertexFrom.SurfacePoint();

    for (var n = 0; n < chain.Length; n++)
    {
      var nearest = 0;
      var distance = Double.MaxValue;
      for (var m = 0; m < pending.Count; m++)
      {
        var atStart = pending[m].PointAtStart.DistanceTo(tangent);
        var atEnd = pending[m].PointAtEnd.DistanceTo(tangent);
        if (atStart < distance)
        {
          nearest = m;
          distance = atStart;
          reversed[n] = false;
        }
        if (atEnd < distance)
        {
          nearest = m;
          distance = atEnd;
          reversed[n] = true;
        }
      }
      chain[n] = pending[nearest];
      tangent = reversed[n] ? chain[n].PointAtStart : chain[n].PointAtEnd;
      pending.RemoveAt(nearest);
    }
    return chain;
  }

  public int[] SubDFaceIds(int brepFaceIndex)
  {
    this.ResolveFaces();
    return this._subdFacesOfBrepFace!.TryGetValue(brepFaceIndex, out var ids) ? ids : System.Array.Empty<System.Int32>();
  }

  public int[] BrepFaceIndices(int subdFaceId)
  {
    this.ResolveFaces();
    return this._brepFacesOfSubDFace!.TryGetValue(subdFaceId, out var indices) ? indices : System.Array.Empty<System.Int32>();
  }

  /// <summary>
  /// Runs once. An unpacked conversion groups SubD face ids by pack id, skipping pack id 0; each
  /// face of Brep is then matched by pack id to its sorted group, and the reverse table is filled
  /// in the same pass. If either Brep is null, both tables stay empty.
  /// </summary>
  private void ResolveFaces()
  {
    if (this._subdFacesOfBrepFace is not null)
      return;
    this._subdFacesOfBrepFace = new System.Collections.Generic.Dictionary<System.Int32, System.Int32[]>();
    this._brepFacesOfSubDFace = new System.Collections.Generic.Dictionary<System.Int32, System.Int32[]>();
    var ordered = this.Brep is null ? null : this._subd.ToBrep(Rhino.Geometry.SubDToBrepOptions.DefaultUnpacked);
    if (ordered is null)
      return;

    var idsByPack = new System.Collections.Generic.Dictionary<System.Int32, System.Collections.Generic.HashSet<System.Int32>>();
    foreach (var face in ordered.Faces)
    {
      if (face.PackId == 0)
        continue;
      if (!idsByPack.TryGetValue((System.Int32)face.PackId, out var ids))
      {
        ids = new System.Collections.Generic.HashSet<System.Int32>();
        idsByPack.Add((System.Int32)face.PackId, ids);
      }
      ids.Add((System.Int32)face.ProxyBrepSubDFaceId);
    }

    var facesById = new System.Collections.Generic.Dictionary<System.Int32, System.Collections.Generic.List<System.Int32>>();
    foreach (var face in this.Brep!.Faces)
    {
      if (!idsByPack.TryGetValue((System.Int32)face.PackId, out var ids))
        continue;
      var sorted = new System.Collections.Generic.List<System.Int32>(ids);
      sorted.Sort();
      this._subdFacesOfBrepFace!.Add(face.FaceIndex, sorted.ToArray());
      foreach (var id in sorted)
      {
        if (!facesById.TryGetValue(id, out var faceList))
        {
          faceList = new System.Collections.Generic.List<System.Int32>();
          facesById.Add(id, faceList);
        }
        faceList.Add(face.FaceIndex);
      }
    }
    foreach (var pair in facesById)
      this._brepFacesOfSubDFace!.Add(pair.Key, pair.Value.ToArray());
  }

  /// <summary>
  /// Samples each curve at a quarter and three quarters of its length and keeps every Brep edge
  /// within 1 percent of that length; a 10 unit edge allows 0.1. A Brep edge covering both samples
  /// appears once, a SubD edge spread over two Brep edges yields both, and a null curve gives an
  /// empty array.
  /// </summary>
  private void Map(System.Collections.Generic.List<Rhino.Geometry.SubDEdge> requested)
  {
    // Match sample points along each requested SubD edge back to the converted Brep edges
    // instead of consuming edge ordering sequentially.
    var boxes = new Rhino.Geometry.BoundingBox[this.Brep!.Edges.Count];
    for (var e = 0; e < boxes.Length; e++)
      boxes[e] = this.Brep.Edges[e].GetBoundingBox(false);
    var hits = new System.Collections.Generic.List<System.Int32>();
    foreach (var edge in requested)
    {
      hits.Clear();
      var curve = edge.ToNurbsCurve(true);
      if (curve is not null)
      {
        var tolerance = 0.01 * curve.GetLength();
        this.Sample(curve.PointAtNormalizedLength(0.25), tolerance, boxes, hits);
        this.Sample(curve.PointAtNormalizedLength(0.75), tolerance, boxes, hits);
      }
      this._brepEdges[edge.Id] = hits.ToArray();
    }
  }

  private void Sample(Rhino.Geometry.Point3d point, double tolerance, Rhino.Geometry.BoundingBox[] boxes, System.Collections.Generic.List<System.Int32> hits)
  {
    for (var e = 0; e < boxes.Length; e++)
    {
      // The bounding box test is a cheap reject before the exact closest-point check.
      if (hits.Contains(e) || boxes[e].ClosestPoint(point).DistanceTo(point) > tolerance)
        continue;
      var edge = this.Brep!.Edges[e];
      if (!edge.ClosestPoint(point, out var parameter))
        continue;
      if (edge.PointAt(parameter).DistanceTo(point) > tolerance)
        continue;
      hits.Add(e);
    }
  }

  /// <summary>
  /// The result tells the constructor whether a remap is needed.
  /// </summary>
  private bool SplitPartialRuns(System.Collections.Generic.List<Rhino.Geometry.SubDEdge> requested)
  {
    // Split Brep edges at the SubD edge vertices, unless another requested SubD edge
    // continues along the same Brep edge at that vertex.
    var splits = new System.Collections.Generic.Dictionary<System.Int32, System.Collections.Generic.List<System.Double>>();
    foreach (var edge in requested)
    {
      foreach (var e in this._brepEdges[edge.Id]!)
      {
        var brepEdge = this.Brep!.Edges[e];
        var interval = brepEdge.Domain;
        var tolerance = 1e-6 * interval.Length;
        foreach (var vertex in new[ ] { edge.VertexFrom, edge.VertexTo })
        {
          if (!this._splitEveryEdge && this.Continues(edge, vertex, e))
            continue;
          if (!brepEdge.ClosestPoint(vertex.SurfacePoint(), out var parameter))
            continue;
          // Points at or near an existing end need no split; the same tolerance also merges
          // near-equal parameters below.
          if (parameter <= interval.Min + tolerance || parameter >= interval.Max - tolerance)
            continue;
          if (!splits.TryGetValue(e, out var list))
          {
            list = new System.Collections.Generic.List<System.Double>();
            splits.Add(e, list);
          }
          if (!list.Exists(p => System.Math.Abs(p - parameter) <= tolerance))
            list.Add(parameter);
        }
      }
    }
    if (splits.Count == 0)
      return false;

    // Splits go into a duplicate, so the Brep from the conversion call is left unchanged; each
    // edge's parameters are sorted ascending before splitting.
    this.Brep = this.Brep!.DuplicateBrep();
    foreach (var pair in splits)
    {
      pair.Value.Sort();
      this.Brep.Edges.SplitEdgeAtParameters(pair.Key, pair.Value);
    }
    this.Brep.Compact();
    this.Brep.SetTolerancesBoxesAndFlags();
    return true;
  }

  /// <summary>
  /// True when another requested edge at the vertex is already mapped to the same Brep edge.
  /// </summary>
  private bool Continues(Rhino.Geometry.SubDEdge edge, Rhino.Geometry.SubDVertex vertex, int brepEdgeIndex)
  {
    for (var e = 0; e < vertex.EdgeCount; e++)
    {
      var other = vertex.EdgeAt(e);
      if (other is null || other.Id == edge.Id || !this._brepEdges.TryGetValue(other.Id, out var indices)
        || indices is null || System.Array.IndexOf(indices, brepEdgeIndex) < 0)
        continue;
      return true;
    }
    return false;
  }
}
