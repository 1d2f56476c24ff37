/*
 * Builds a directed graph keyed by object id from a document's primary and secondary objects and
 * answers reachability questions on it. Parameters and components become GraphNodes whose in and
 * out edges are other node ids. The recipient and source queries walk those edges, and a
 * bidirectional breadth-first search finds a connecting path. The count properties are computed
 * lazily and cached, because the graph is never changed after construction.
 */
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper2.Doc;

public partial class DocumentGraph : IEnumerable<Guid>
{
  /// <summary>
  /// Maps each node's ObjectId to its node; Dictionary.Add throws if two objects yield the same id.
  /// </summary>
  readonly Dictionary<Guid, GraphNode> _graph;
  /// <summary>
  /// A value of -1 means not computed yet; each property fills its field once, under a lock on
  /// _graph, and re-checks inside the lock.
  /// </summary>
  int _objectCount = -1;
  int _edgeCount = -1;
  int _wireCount = -1;

  public DocumentGraph(Document document)
  {
    if (document is null)
      throw new ArgumentNullException(nameof(document));

    _graph = new Dictionary<Guid, GraphNode>();
    foreach (var docObject in document.Objects.PrimaryAndSecondary)
    {
      GraphNode graphNode;
      var param = docObject as IParameter;
      var comp = docObject as Component;
      // Parameters are tested before components, and anything else becomes an edgeless node.
      if (param is not null)
        graphNode = GraphNode.CreateFromParameter(param);
      else if (comp is not null)
        graphNode = GraphNode.CreateFromComponent(comp);
      else
        graphNode = GraphNode.CreateFromDocumentObject(docObject);

      if (graphNode is not null)
        _graph.Add(graphNode.ObjectId, graphNode);
    }
  }

  public int NodeCount => _graph.Count;
  public int ObjectCount
  {
    get
    {
      if (_objectCount >= 0)
        return _objectCount;

      lock (_graph)
      {
        if (_objectCount < 0)
        {
          var hash = new HashSet<Guid>();
          // Nodes sharing a RootId count as one object.
          foreach (var node in _graph.Values)
            hash.Add(node.RootId);
          _objectCount = hash.Count;
        }
      }
      return _objectCount;
    }
  }
  public int EdgeCount
  {
    get
    {
      if (_edgeCount >= 0)
        return _edgeCount;

      lock (_graph)
      {
        if (_edgeCount < 0)
        {
          _edgeCount = 0;
          // Each edge is stored as an in edge on its target, so summing InCount counts every edge
          // once.
          foreach (var node in _graph.Values)
            _edgeCount += node.InCount;
        }
      }
      return _edgeCount;
    }
  }
  public int WireCount
  {
    get
    {
      if (_wireCount >= 0)
        return _wireCount;

      lock (_graph)
      {
        if (_wireCount < 0)
        {
          _wireCount = 0;
          foreach (var fromNode in _graph.Values)
            for (int i = 0; i < fromNode.InCount; i++)
              if (_graph[fromNode.InEdge(i)].RootId != fromNode.RootId)
                _wireCount++;
        }
      }
      return _wireCount;
    }
  }

  public HashSet<Guid> ImmediateRecipients(Guid id)
  {
    var hash = new HashSet<Guid>();
    if (_graph.TryGetValue(id, out var node))
      hash.UnionWith(node.OutEdges);
    return hash;
  }
  /// <summary>
  /// Returns every node reachable forward from id, excluding id itself unless a cycle leads back to
  /// it; an unknown id gives an empty set.
  /// </summary>
  public HashSet<Guid> AllRecipients(Guid id)
  {
    var hash = new HashSet<Guid>();
    if (!_graph.TryGetValue(id, out var node))
      return hash;

    AppendRecipients(id, hash);
    return hash;
  }
  /// <summary>
  /// Keeps only the reachable nodes that have no out edges.
  /// </summary>
  public HashSet<Guid> TerminalRecipients(Guid id)
  {
    var hash = AllRecipients(id);
    if (hash.Count == 0)
      return hash;

    var sub = new HashSet<Guid>();
    foreach (var h in hash)
      if (_graph[h].OutCount == 0)
        sub.Add(h);
    return sub;
  }

  public HashSet<Guid> ImmediateSources(Guid id)
  {
    var hash = new HashSet<Guid>();
    if (_graph.TryGetValue(id, out var node))
      hash.UnionWith(node.InEdges);
    return hash;
  }
  public HashSet<Guid> AllSources(Guid id)
  {
    var hash = new HashSet<Guid>();
    if (!_graph.TryGetValue(id, out var node))
      return hash;

    AppendSources(id, hash);
    return hash;
  }
  /// <summary>
  /// Keeps only the reachable sources that have no in edges.
  /// </summary>
  public HashSet<Guid> TerminalSources(Guid id)
  {
    var hash = AllSources(id);
    if (hash.Count == 0)
      return hash;

    var sub = new HashSet<Guid>();
    foreach (var h in hash)
      if (_graph[h].InCount == 0)
        sub.Add(h);
    return sub;
  }

  /// <summary>
  /// Depth-first recursion, with hash used both as the result and as the visited set, so cycles end
  /// and each node is expanded once.
  /// </summary>
  private void AppendRecipients(Guid id, HashSet<Guid> hash)
  {
    if (!_graph.TryGetValue(id, out var node))
      return;

    foreach (var edge in node.OutEdges)
    {
      if (!hash.Contains(edge))
      {
        hash.Add(edge);
        AppendRecipients(edge, hash);
      }
    }
  }
  private void AppendSources(Guid id, HashSet<Guid> hash)
  {
    if (!_graph.TryGetValue(id, out var node))
      return;

    foreach (var edge in node.InEdges)
    {
      if (!hash.Contains(edge))
      {
        hash.Add(edge);
        AppendSources(edge, hash);
      }
    }
  }

  /// <summary>
  /// Returns the result of BidirectionalSearch as is, which includes null.
  /// </summary>
  public GraphPath AnyPathSearch(Guid start, Guid end)
  {
    return BidirectionalSearch(start, end);
  }

  /// <summary>
  /// Breadth-first search forwards from start (out edges) and backwards from end (in edges) until
  /// the two fronts meet. Returns null for unknown ids or when end cannot be reached from start.
  /// </summary>
  private GraphPath? BidirectionalSearch(Guid start, Guid end)
  {
    if (!_graph.ContainsKey(start) || !_graph.ContainsKey(end))
      return null;
    if (start == end)
      return new GraphPath(new[] { start });

    // Forward maps each reached node to its predecessor and backward maps each to its successor
    // toward end; start and end map to themselves so that reconstruction can stop.
    var forward = new Dictionary<Guid, Guid> { { start, start } };
    var backward = new Dictionary<Guid, Guid> { { end, end } };
    var forwardFront = new List<Guid> { start };
    var backwardFront = new List<Guid> { end };

    while (forwardFront.Count > 0 && backwardFront.Count > 0)
    {
      // Expand the smaller front by one level.
      bool expandForward = forwardFront.Count <= backwardFront.Count;
      var front = expandForward ? forwardFront : backwardFront;
      var visited = expandForward ? forward : backward;
      var other = expandForward ? backward : forward;
      var next = new List<Guid>();

      foreach (var id in front)
      {
        if (!_graph.TryGetValue(id, out var node))
          continue;
        foreach (var edge in expandForward ? node.OutEdges : node.InEdges)
        {
          if (visited.ContainsKey(edge))
            continue;
          visited.Add(edge, id);
          // The fronts meet here; for A→B→C the forward pass reaches B, then C, which is already
          // in backward, and the two walks give [A, B, C].
          if (other.ContainsKey(edge))
          {
            var path = new List<Guid>();
            for (var f = edge; ; f = forward[f])
            {
              path.Insert(0, f);
              if (f == start) break;
            }
            for (var b = edge; b != end;)
            {
              b = backward[b];
              path.Add(b);
            }
            return new GraphPath(path);
          }
          next.Add(edge);
        }
      }

      if (expandForward)
        forwardFront = next;
      else
        backwardFront = next;
    }
    return null;
  }

  /// <summary>
  /// Yields node ObjectIds in dictionary order.
  /// </summary>
  public IEnumerator<Guid> GetEnumerator()
  {
    foreach (var pair in _graph)
      yield return pair.Key;
  }
  System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
  {
    foreach (var pair in _graph)
      yield return pair.Key;
  }
}
