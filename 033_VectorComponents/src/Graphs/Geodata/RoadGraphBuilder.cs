using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace VectorComponents.Graphs.Geodata;

/// <summary>
/// Provides functionality to construct and manipulate road graphs from road segment data.
/// </summary>
/// <remarks>Segments are clipped to a boundary polygon and joined at their shared junctions. Shape points are
/// simplified away, short edges are contracted and parallel edges are merged. Optionally, unknown speeds are
/// filled from neighbouring edges, only the largest strongly connected component is kept, and nodes are snapped
/// to a grid. Vertex heights and polygon containment can also be queried.</remarks>
internal sealed class RoadGraphBuilder(ValueTuple<double, double>[] boundary)
{
  private readonly ValueTuple<double, double>[] _boundary = boundary;

  private List<ValueTuple<double, double>> _nodes = [];
  private List<WorkEdge> _edges = [];

  public int RawNodeCount { get; private set; }

  public int RawEdgeCount { get; private set; }

  public int UnknownSpeedCount { get; private set; }

  public CancellationToken Token { get; set; }

  /// Builds the road graph from ordered segments. `speed` and `tag` convert a
  /// segment's raw fields to graph columns. `tolerance` is the simplification
  /// distance; `fillSpeeds` assigns the neighbourhood's speed to unattested
  /// edges; `stronglyConnected` keeps only the largest strongly connected
  /// component; `grid` snaps the result to (originX + i*spacing, originY + j*spacing)
  /// when its spacing is positive.
  public RoadGraph Build(RoadSegment[] segments, Func<RoadSegment, byte> speed,
    Func<RoadSegment, int> tag, double tolerance, bool fillSpeeds, bool stronglyConnected,
    ValueTuple<double, double, double> grid = default)
  {
    // Segments must arrive ordered along each road: junction ids are matched only at a segment's
    // own start and end, so a node id shared by two segments becomes one graph node.
    AddSegments(segments, speed, tag);
    RawNodeCount = _nodes.Count;
    RawEdgeCount = _edges.Count;

    if (fillSpeeds)
    {
      // Counted before filling, so this is the number of edges that had speed 0 on input,
      // including any that found no attested neighbour and still hold 0.
      UnknownSpeedCount = FillUnknownSpeeds();
    }

    // Simplification and short-edge contraction feed each other, and both can
    // merge the edges a node was thought to separate; iterate to a fixed point.
    for (int i = 0; i < 32; i++)
    {
      Token.ThrowIfCancellationRequested();
      var before = (_nodes.Count, _edges.Count);
      SimplifyChains(tolerance);
      ContractShortEdges(tolerance);
      if ((_nodes.Count, _edges.Count) == before)
      {
        break;
      }
    }

    // Runs after merging so the components are judged on the final topology; it drops nodes but
    // never moves them.
    if (stronglyConnected)
    {
      KeepLargestStronglyConnectedComponent();
    }

    // A non-positive spacing, including the default tuple, disables snapping.
    if (grid.Item3 > 0)
    {
      SnapToGrid(grid.Item1, grid.Item2, grid.Item3);
    }

    return new RoadGraph
    {
      X = _nodes.Select(n => n.Item1).ToArray(),
      Y = _nodes.Select(n => n.Item2).ToArray(),
      A = _edges.Select(e => e.A).ToArray(),
      B = _edges.Select(e => e.B).ToArray(),
      OneWay = _edges.Select(e => e.OneWay).ToArray(),
      Speeds = _edges.Select(e => e.Speed).ToArray(),
      Tags = _edges.Select(e => e.Tag).ToArray()
    };
  }

  /// The height of the nearest profiled point to each vertex, NaN where no
  /// profile sample lies within `radius`.
  public static double[] VertexHeights(RoadGraph graph, RoadSegment[] segments, double radius)
  {
    // Cells are `radius` wide, so every sample within `radius` of a vertex lies in the vertex's
    // cell or one of its eight neighbours, which is the 3x3 block searched below.
    ValueTuple<long, long> Cell(double x, double y) =>
      ((long)Math.Floor(x / radius), (long)Math.Floor(y / radius));

    var grid = new Dictionary<ValueTuple<long, long>, List<ValueTuple<double, double, double>>>();
    foreach (RoadSegment segment in segments)
    {
      // Heights are read at the same index as Points, so a segment that has heights must have one
      // per point.
      if (segment.Heights == null)
      {
        continue;
      }

      for (int v = 0; v < segment.Points.Length; v++)
      {
        var (x, y) = segment.Points[v];
        var cell = Cell(x, y);
        if (!grid.TryGetValue(cell, out var bucket))
        {
          grid[cell] = bucket = [];
        }

        bucket.Add((x, y, segment.Heights[v]));
      }
    }

    var heights = new double[graph.NodeCount];
    for (int n = 0; n < heights.Length; n++)
    {
      var (cx0, cy0) = Cell(graph.X[n], graph.Y[n]);
      // The search radius shrinks to each accepted sample's squared distance, so the last sample
      // kept is the nearest; a sample exactly at `radius` still counts.
      double r2 = radius * radius;
      heights[n] = double.NaN;
      for (long cx = cx0 - 1; cx <= cx0 + 1; cx++)
      {
        for (long cy = cy0 - 1; cy <= cy0 + 1; cy++)
        {
          if (!grid.TryGetValue((cx, cy), out var bucket))
          {
            continue;
          }

          foreach (var (x, y, z) in bucket)
          {
            double d = (x - graph.X[n]) * (x - graph.X[n]) + (y - graph.Y[n]) * (y - graph.Y[n]);
            if (d <= r2)
            {
              r2 = d;
              heights[n] = z;
            }
          }
        }
      }
    }

    return heights;
  }

  // Even-odd ray casting: returns true when the point lies inside the polygon.
  public static bool Contains((double, double)[] polygon, double x, double y)
  {
    bool inside = false;
    for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
    {
      var (xi, yi) = polygon[i];
      var (xj, yj) = polygon[j];
      // The half-open test counts a vertex lying on the ray for only one of its two edges, and it
      // also guarantees yj != yi, so the division never divides by zero.
      if ((yi > y) != (yj > y) && x < (xj - xi) * (y - yi) / (yj - yi) + xi)
      {
        inside = !inside;
      }
    }

    return inside;
  }

  // The segments arrive ordered along the road, so consecutive vertices form
  // graph edges. A piece that keeps a segment's own start or end takes the
  // shared junction node there, so ways meet where they say they do; all other
  // points, including those cut at the boundary, become new vertices.
  private void AddSegments(RoadSegment[] segments, Func<RoadSegment, byte> speed, Func<RoadSegment, int> tag)
  {
    var junctions = new Dictionary<long, int>();

    int Node(long id, ValueTuple<double, double> point)
    {
      if (!junctions.TryGetValue(id, out int index))
      {
        index = _nodes.Count;
        _nodes.Add(point);
        junctions[id] = index;
      }

      return index;
    }

    int NewVertex(ValueTuple<double, double> point)
    {
      _nodes.Add(point);
      return _nodes.Count - 1;
    }

    foreach (RoadSegment segment in segments)
    {
      var points = segment.Points;
      long first = segment.JunctionStart;
      long last = segment.JunctionEnd;
      bool oneWay = false;
      // "H" keeps the stored point order as the one-way direction; "T" reverses points and swaps
      // the junction ids so every one-way edge runs A to B. Any other value gives a two-way edge.
      if (segment.Direction == "H")
      {
        oneWay = true;
      }
      else if (segment.Direction == "T")
      {
        oneWay = true;
        points = points.Reverse().ToArray();
        (first, last) = (last, first);
      }

      byte edgeSpeed = speed(segment);
      int edgeTag = tag(segment);
      foreach (var (part, keepsStart, keepsEnd) in Clip(points))
      {
        var indices = new int[part.Count];
        for (int i = 0; i < part.Count; i++)
        {
          // Only a piece end that is the segment's own end takes a shared junction node; boundary
          // cut points always get fresh vertices, so two roads cut at the same place stay
          // unjoined.
          indices[i] = i == 0 && keepsStart ? Node(first, part[i])
            : i == part.Count - 1 && keepsEnd ? Node(last, part[i])
            : NewVertex(part[i]);
        }

        for (int i = 1; i < indices.Length; i++)
        {
          // Consecutive points that map to the same node, as when a closed piece starts and ends
          // at one junction, would give a self-loop and are skipped.
          if (indices[i - 1] != indices[i])
          {
            _edges.Add(new WorkEdge
            {
              A = indices[i - 1],
              B = indices[i],
              OneWay = oneWay,
              Speed = edgeSpeed,
              Tag = edgeTag
            });
          }
        }
      }
    }
  }

  // Splits a polyline at its boundary crossings, keeping the pieces that lie
  // inside. Each piece is flagged with whether its start and end are the
  // polyline's own start and end rather than points cut at the boundary.
  private List<ValueTuple<List<ValueTuple<double, double>>, bool, bool>> Clip(
    ValueTuple<double, double>[] points)
  {
    var result = new List<ValueTuple<List<ValueTuple<double, double>>, bool, bool>>();
    List<ValueTuple<double, double>> current = null;
    bool startClipped = false;
    var boundary = _boundary;
    for (int i = 0; i < points.Length - 1; i++)
    {
      var a = points[i];
      var b = points[i + 1];
      var cuts = new List<double> { 0, 1 };
      for (int j = 0, k = boundary.Length - 1; j < boundary.Length; k = j++)
      {
        // Crossings within 1e-9 of either end are ignored because 0 and 1 are already cuts;
        // counting them again would produce zero-length pieces.
        if (SegmentIntersection(a, b, boundary[k], boundary[j], out double t) && t > 1e-9 && t < 0.999999999)
        {
          cuts.Add(t);
        }
      }

      cuts.Sort();
      for (int j = 0; j < cuts.Count - 1; j++)
      {
        // Each span between adjacent cuts is classified by its midpoint; with cuts {0, 0.4, 1},
        // the spans [0, 0.4] and [0.4, 1] are tested at 0.2 and 0.7.
        var p = Lerp(a, b, cuts[j]);
        var q = Lerp(a, b, cuts[j + 1]);
        var mid = Lerp(a, b, 0.5 * (cuts[j] + cuts[j + 1]));
        if (Contains(boundary, mid.Item1, mid.Item2))
        {
          if (current == null)
          {
            current = [p];
            // True only when the piece begins at the very first point of the polyline, that is,
            // when the first span of its first segment is inside.
            startClipped = i == 0 && j == 0;
          }

          current.Add(q);
        }
        else if (current != null)
        {
          result.Add((current, startClipped, false));
          current = null;
        }
      }
    }

    if (current != null)
    {
      // A piece still open after the last segment ends at the polyline's own last point, so its
      // end is flagged as kept.
      result.Add((current, startClipped, true));
    }

    return result;
  }

  // Returns whether the two segments intersect, with the crossing parameter
  // along the first segment.
  private static bool SegmentIntersection(ValueTuple<double, double> p0, ValueTuple<double, double> p1,
    ValueTuple<double, double> q0, ValueTuple<double, double> q1, out double t)
  {
    t = double.NaN;
    double rx = p1.Item1 - p0.Item1;
    double ry = p1.Item2 - p0.Item2;
    double sx = q1.Item1 - q0.Item1;
    double sy = q1.Item2 - q0.Item2;
    double denom = rx * sy - ry * sx;
    // Parallel and collinear segments count as non-crossing, so a road running along the boundary
    // adds no cut points.
    if (Math.Abs(denom) < 1e-12)
    {
      return false;
    }

    double dx = q0.Item1 - p0.Item1;
    double dy = q0.Item2 - p0.Item2;
    t = (dx * sy - dy * sx) / denom;
    double u = (dx * ry - dy * rx) / denom;
    return t >= 0 && t <= 1 && u >= 0 && u <= 1;
  }

  private static ValueTuple<double, double> Lerp(ValueTuple<double, double> a,
    ValueTuple<double, double> b, double t) => (a.Item1 + t * (b.Item1 - a.Item1), a.Item2 + t * (b.Item2 - a.Item2));

  private static double Distance(ValueTuple<double, double> a, ValueTuple<double, double> b) =>
    Math.Sqrt((a.Item1 - b.Item1) * (a.Item1 - b.Item1) + (a.Item2 - b.Item2) * (a.Item2 - b.Item2));

  // An edge whose road carries no speed takes the road class of its
  // neighbourhood through iterated voting: edges are assigned the modal speed
  // among attested neighbours until no further edge can be assigned. This runs
  // before any merging, where the separate edges at a junction are still those
  // that carry the two classes.
  private int FillUnknownSpeeds()
  {
    int unknown = _edges.Count(e => e.Speed == 0);
    var incidence = Incidence();
    bool assigned = true;
    while (assigned)
    {
      assigned = false;
      var decisions = new List<ValueTuple<int, byte>>();
      for (int e = 0; e < _edges.Count; e++)
      {
        if (_edges[e].Speed != 0)
        {
          continue;
        }

        // Ties go to the smallest speed so the result does not depend on edge order; 0 means
        // unknown and never votes.
        var mode = incidence[_edges[e].A].Concat(incidence[_edges[e].B])
          .Select(j => _edges[j].Speed).Where(s => s != 0)
          .GroupBy(s => s).OrderByDescending(g => g.Count()).ThenBy(g => g.Key)
          .FirstOrDefault();
        if (mode != null)
        {
          decisions.Add((e, mode.Key));
        }
      }

      // Decisions are applied only after the scan, so within one round every assignment is based
      // on the speeds from earlier rounds. The loop ends when a round assigns nothing, which
      // leaves edges with no attested neighbour at 0.
      foreach (var (e, speed) in decisions)
      {
        var edge = _edges[e];
        edge.Speed = speed;
        _edges[e] = edge;
        assigned = true;
      }
    }

    return unknown;
  }

  private List<int>[] Incidence()
  {
    var incidence = new List<int>[_nodes.Count];
    for (int n = 0; n < incidence.Length; n++)
    {
      incidence[n] = new List<int>(4);
    }

    for (int e = 0; e < _edges.Count; e++)
    {
      incidence[_edges[e].A].Add(e);
      incidence[_edges[e].B].Add(e);
    }

    return incidence;
  }

  private int Other(int edge, int node) => _edges[edge].A == node ? _edges[edge].B : _edges[edge].A;

  // Nodes joining exactly two edges with the same class attributes are shape
  // points of one way; each maximal run of such nodes becomes a single edge
  // carrying the geometry that Ramer-Douglas-Peucker retains. A closed run
  // that would simplify to fewer than four nodes is kept unsimplified.
  private void SimplifyChains(double tolerance)
  {
    var incidence = Incidence();
    bool[] chain = new bool[_nodes.Count];
    bool IsChain(int node)
    {
      var list = incidence[node];
      if (list.Count != 2)
      {
        return false;
      }

      var e0 = _edges[list[0]];
      var e1 = _edges[list[1]];
      // A node whose two edges lead back to the same neighbour is kept, so a two-edge loop does
      // not collapse into one edge. A one-way node qualifies only if one edge enters it and the
      // other leaves it.
      return Other(list[0], node) != Other(list[1], node)
        && e0.Speed == e1.Speed && e0.Tag == e1.Tag && e0.OneWay == e1.OneWay
        && (!e0.OneWay || (e0.B == node && e1.A == node) || (e1.B == node && e0.A == node));
    }

    for (int n = 0; n < chain.Length; n++)
    {
      chain[n] = IsChain(n);
    }

    var visited = new bool[_edges.Count];
    var result = new List<WorkEdge>();
    void Walk(int start, int firstEdge)
    {
      var sequence = new List<int> { start };
      int node = start;
      int edge = firstEdge;
      do
      {
        visited[edge] = true;
        int next = Other(edge, node);
        sequence.Add(next);
        // Reaching the start again means the run was a closed ring.
        if (!chain[next] || next == start)
        {
          break;
        }

        var list = incidence[next];
        edge = list[0] == edge ? list[1] : list[0];
        node = next;
      } while (!visited[edge]);

      var d = _edges[firstEdge];
      // For a one-way chain, the run is walked along the direction of its first edge when that
      // edge leaves `start`, and output edges are flipped otherwise, so direction is preserved.
      bool forward = !d.OneWay || d.A == start;
      var simplified = Simplify(sequence, tolerance);
      // A closed run with fewer than four nodes would become two or fewer distinct edges, which
      // Dedupe would merge or drop, so the ring is kept whole.
      if (sequence[0] == sequence[sequence.Count - 1] && simplified.Count < 4)
      {
        simplified = sequence;
      }

      for (int i = 1; i < simplified.Count; i++)
      {
        int a = forward ? simplified[i - 1] : simplified[i];
        int b = forward ? simplified[i] : simplified[i - 1];
        result.Add(new WorkEdge { A = a, B = b, OneWay = d.OneWay, Speed = d.Speed, Tag = d.Tag });
      }
    }

    for (int n = 0; n < _nodes.Count; n++)
    {
      if (chain[n])
      {
        continue;
      }

      foreach (int e in incidence[n])
      {
        if (!visited[e])
        {
          Walk(n, e);
        }
      }
    }

    // Edges left unvisited here belong to rings made only of chain nodes, which have no end node
    // to start from.
    for (int e = 0; e < _edges.Count; e++)
    {
      if (!visited[e])
      {
        Walk(_edges[e].A, e);
      }
    }

    _edges = result;
    Dedupe();
    Compact();
  }

  // Douglas-Peucker on an open run of nodes fixed at both ends; a closed run
  // is first cut at its farthest node, which becomes its new endpoint.
  private List<int> Simplify(List<int> sequence, double tolerance)
  {
    bool[] keep = new bool[sequence.Count];
    keep[0] = keep[sequence.Count - 1] = true;
    var stack = new Stack<ValueTuple<int, int>>();
    stack.Push((0, sequence.Count - 1));
    while (stack.Count > 0)
    {
      var (lo, hi) = stack.Pop();
      if (hi - lo < 2)
      {
        continue;
      }

      var a = _nodes[sequence[lo]];
      var b = _nodes[sequence[hi]];
      int split = -1;
      double farthest = tolerance;
      for (int i = lo + 1; i < hi; i++)
      {
        double d = DistanceToSegment(_nodes[sequence[i]], a, b);
        if (d > farthest)
        {
          split = i;
          farthest = d;
        }
      }

      // For a closed run the two ends are the same node, so no point lies off the chord. The ring
      // is split at the node farthest from that end so it keeps some shape.
      if (split < 0 && sequence[lo] == sequence[hi])
      {
        farthest = -1;
        for (int i = lo + 1; i < hi; i++)
        {
          double d = Distance(_nodes[sequence[i]], a);
          if (d > farthest)
          {
            split = i;
            farthest = d;
          }
        }
      }

      if (split >= 0)
      {
        keep[split] = true;
        stack.Push((lo, split));
        stack.Push((split, hi));
      }
    }

    var result = new List<int>();
    for (int i = 0; i < sequence.Count; i++)
    {
      if (keep[i])
      {
        result.Add(sequence[i]);
      }
    }

    return result;
  }

  private static double DistanceToSegment(ValueTuple<double, double> p,
    ValueTuple<double, double> a, ValueTuple<double, double> b)
  {
    double dx = b.Item1 - a.Item1;
    double dy = b.Item2 - a.Item2;
    double length = dx * dx + dy * dy;
    if (length < 1e-12)
    {
      return Distance(p, a);
    }

    double t = Math.Max(0, Math.Min(1, ((p.Item1 - a.Item1) * dx + (p.Item2 - a.Item2) * dy) / length));
    return Distance(p, (a.Item1 + t * dx, a.Item2 + t * dy));
  }

  // Edges shorter than the tolerance merge their endpoints, shortest first,
  // as long as the centroids of the two clusters lie within the tolerance.
  // Each node moves to the centroid of its cluster; parallel edges that
  // result are merged, keeping the greater speed.
  private void ContractShortEdges(double tolerance)
  {
    var parent = Enumerable.Range(0, _nodes.Count).ToArray();
    var sumX = _nodes.Select(n => n.Item1).ToArray();
    var sumY = _nodes.Select(n => n.Item2).ToArray();
    var count = Enumerable.Repeat(1, _nodes.Count).ToArray();
    int Find(int i)
    {
      while (parent[i] != i)
      {
        // Path halving keeps Find close to constant time without recursion.
        parent[i] = parent[parent[i]];
        i = parent[i];
      }

      return i;
    }

    ValueTuple<double, double> Centroid(int root) =>
      (sumX[root] / count[root], sumY[root] / count[root]);

    foreach (var (edge, _) in Enumerable.Range(0, _edges.Count)
      .Select(i => (i, Distance(_nodes[_edges[i].A], _nodes[_edges[i].B])))
      .Where(e => e.Item2 < tolerance).OrderBy(e => e.Item2))
    {
      int a = Find(_edges[edge].A);
      int b = Find(_edges[edge].B);
      // Comparing cluster centroids rather than edge lengths stops a long run of short edges from
      // chaining into one cluster wider than the tolerance.
      if (a == b || Distance(Centroid(a), Centroid(b)) >= tolerance)
      {
        continue;
      }

      parent[b] = a;
      sumX[a] += sumX[b];
      sumY[a] += sumY[b];
      count[a] += count[b];
    }

    // Each node takes its cluster's mean position; a lone node keeps its own position because its
    // count is 1.
    var nodes = new ValueTuple<double, double>[_nodes.Count];
    for (int n = 0; n < _nodes.Count; n++)
    {
      nodes[n] = Centroid(Find(n));
    }

    for (int e = 0; e < _edges.Count; e++)
    {
      var edge = _edges[e];
      edge.A = Find(edge.A);
      edge.B = Find(edge.B);
      _edges[e] = edge;
    }

    _nodes = nodes.ToList();
    Dedupe();
    Compact();
  }

  // Edges sharing their endpoints are one road seen from two directions;
  // opposite one-way edges combine into a two-way edge with the higher speed.
  // Iterating a dictionary would serialize equal-speed parallel edges in an
  // implementation-defined order, so the pairs are emitted in the order their
  // first edge was seen.
  private void Dedupe()
  {
    var pairs = new Dictionary<ValueTuple<int, int>, ValueTuple<bool, bool, byte, int>>();
    var order = new List<ValueTuple<int, int>>();
    foreach (WorkEdge e in _edges)
    {
      // Self-loops, including edges whose ends were merged by contraction or snapping, are removed
      // here.
      if (e.A == e.B)
      {
        continue;
      }

      var key = (Math.Min(e.A, e.B), Math.Max(e.A, e.B));
      // `forward` means the road can be travelled from the lower index to the higher; a two-way
      // edge sets both flags.
      bool forward = !e.OneWay || e.A < e.B;
      bool reverse = !e.OneWay || e.A > e.B;
      if (pairs.TryGetValue(key, out var existing))
      {
        // Later duplicates add directions and can raise the speed, but the tag is always the first
        // edge's.
        pairs[key] = (existing.Item1 || forward, existing.Item2 || reverse,
          Math.Max(existing.Item3, e.Speed), existing.Item4);
      }
      else
      {
        pairs[key] = (forward, reverse, e.Speed, e.Tag);
        order.Add(key);
      }
    }

    _edges = [];
    foreach (var key in order)
    {
      var (forward, reverse, speed, tag) = pairs[key];
      if (forward && reverse)
      {
        _edges.Add(new WorkEdge { A = key.Item1, B = key.Item2, OneWay = false, Speed = speed, Tag = tag });
      }
      else if (forward)
      {
        _edges.Add(new WorkEdge { A = key.Item1, B = key.Item2, OneWay = true, Speed = speed, Tag = tag });
      }
      else
      {
        _edges.Add(new WorkEdge { A = key.Item2, B = key.Item1, OneWay = true, Speed = speed, Tag = tag });
      }
    }
  }

  /// <summary>
  /// Renumbers nodes by first appearance in the edge list; nodes no longer used by any edge are
  /// dropped.
  /// </summary>
  private void Compact()
  {
    var map = Enumerable.Repeat(-1, _nodes.Count).ToArray();
    var nodes = new List<ValueTuple<double, double>>();
    for (int e = 0; e < _edges.Count; e++)
    {
      var edge = _edges[e];
      if (map[edge.A] < 0)
      {
        map[edge.A] = nodes.Count;
        nodes.Add(_nodes[edge.A]);
      }

      if (map[edge.B] < 0)
      {
        map[edge.B] = nodes.Count;
        nodes.Add(_nodes[edge.B]);
      }

      edge.A = map[edge.A];
      edge.B = map[edge.B];
      _edges[e] = edge;
    }

    _nodes = nodes;
  }

  // Kosaraju's algorithm. Dead ends are the nodes outside the largest
  // strongly connected component; they and their edges are dropped.
  private void KeepLargestStronglyConnectedComponent()
  {
    int n = _nodes.Count;
    var forward = new List<int>[n];
    var reverse = new List<int>[n];
    for (int i = 0; i < n; i++)
    {
      forward[i] = new List<int>();
      reverse[i] = new List<int>();
    }

    foreach (WorkEdge e in _edges)
    {
      forward[e.A].Add(e.B);
      reverse[e.B].Add(e.A);
      if (!e.OneWay)
      {
        forward[e.B].Add(e.A);
        reverse[e.A].Add(e.B);
      }
    }

    var visited = new bool[n];
    var order = new List<int>(n);
    for (int start = 0; start < n; start++)
    {
      if (visited[start])
      {
        continue;
      }

      var stack = new Stack<ValueTuple<int, int>>();
      stack.Push((start, 0));
      visited[start] = true;
      // An explicit stack of (node, next-neighbour) pairs replaces recursion, so long roads cannot
      // overflow the call stack; a node is added to `order` once all its neighbours are done.
      while (stack.Count > 0)
      {
        var (node, next) = stack.Pop();
        if (next < forward[node].Count)
        {
          stack.Push((node, next + 1));
          int target = forward[node][next];
          if (!visited[target])
          {
            visited[target] = true;
            stack.Push((target, 0));
          }
        }
        else
        {
          order.Add(node);
        }
      }
    }

    var component = Enumerable.Repeat(-1, n).ToArray();
    var sizes = new List<int>();
    // The second pass works on the reversed graph in decreasing finish order, so each tree it
    // grows is exactly one strongly connected component.
    for (int i = order.Count - 1; i >= 0; i--)
    {
      int start = order[i];
      if (component[start] >= 0)
      {
        continue;
      }

      int id = sizes.Count;
      int size = 0;
      var stack = new Stack<int>();
      stack.Push(start);
      component[start] = id;
      while (stack.Count > 0)
      {
        int node = stack.Pop();
        size++;
        foreach (int target in reverse[node])
        {
          if (component[target] < 0)
          {
            component[target] = id;
            stack.Push(target);
          }
        }
      }

      sizes.Add(size);
    }

    if (sizes.Count == 0)
    {
      return;
    }

    // If several components share the largest size, the first one found is kept.
    int largest = sizes.IndexOf(sizes.Max());
    _edges = _edges.Where(e => component[e.A] == largest && component[e.B] == largest).ToList();
    Compact();
  }

  private void SnapToGrid(double originX, double originY, double spacing)
  {
    var cells = new Dictionary<ValueTuple<long, long>, int>();
    var nodes = new List<ValueTuple<double, double>>();
    var map = new int[_nodes.Count];
    for (int n = 0; n < _nodes.Count; n++)
    {
      // Math.Round rounds halves to even, so with origin 0 and spacing 10, x = 25 goes to cell 2
      // (20) and x = 35 goes to cell 4 (40). Nodes in the same cell merge into one node.
      var cell = ((long)Math.Round((_nodes[n].Item1 - originX) / spacing),
        (long)Math.Round((_nodes[n].Item2 - originY) / spacing));
      if (!cells.TryGetValue(cell, out int index))
      {
        index = nodes.Count;
        cells[cell] = index;
        nodes.Add((originX + cell.Item1 * spacing, originY + cell.Item2 * spacing));
      }

      map[n] = index;
    }

    for (int e = 0; e < _edges.Count; e++)
    {
      var edge = _edges[e];
      edge.A = map[edge.A];
      edge.B = map[edge.B];
      _edges[e] = edge;
    }

    _nodes = nodes;
    Dedupe();
    Compact();
  }

  private struct WorkEdge
  {
    public int A;

    public int B;

    public bool OneWay;

    public byte Speed;

    public int Tag;
  }
}
