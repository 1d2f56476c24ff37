/*
 * Holds an immutable 2D constraint sketch made of scalars, nodes, edges and goals, each kept in an
 * array. Every editing method checks its input and returns a new ConstraintSystem that reuses the
 * arrays it did not change; when nothing changes it returns the same instance. Edge geometry is
 * not stored: EdgeCurve builds it on demand from node locations and scalars, and hit-testing,
 * lengths, radii, bounds and EdgeCurves all go through it. Iterate runs an Iteration over the
 * current system, clamps the node locations and scalar values it returns, and adds up how far
 * everything moved. The only mutable per-instance state is the cached bounding box.
 */
using Rhino.Geometry;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Constraints.Goals;

namespace Grasshopper2.Types.Constraints;

public sealed class ConstraintSystem
{
  private readonly Scalar[] _scalars;
  private readonly Node[] _nodes;
  private readonly Edge[] _edges;
  private readonly Goal[] _goals;

  /// <summary>
  /// The box starts inverted (min above max), which BoundingBox reads as "not yet computed". Each
  /// new instance starts this way, so its bounds are always recomputed from its own contents.
  /// </summary>
  private BoundingBox _bounds = new BoundingBox(double.PositiveInfinity,double.PositiveInfinity,0,double.NegativeInfinity,double.NegativeInfinity,0);

  public ConstraintSystem()
  {
    _scalars = [];
    // Even an empty system holds the Origin node, so NodeCount starts at 1 and adding a node with
    // the Origin's Id throws.
    _nodes = [Node.Origin];
    _edges = [];
    _goals = [];
  }
  /// <summary>
  /// The arrays are stored as given. Callers pass fresh arrays from Append or Duplicate whenever
  /// contents differ, because shared arrays are never written after construction.
  /// </summary>
  private ConstraintSystem(Scalar[] scalars, Node[] nodes, Edge[] edges, Goal[] goals)
  {
    _scalars = scalars;
    _nodes = nodes;
    _edges = edges;
    _goals = goals;
  }
  /// <summary>
  /// The whole batch is validated before anything is appended, so one unset scalar or Id clash
  /// throws and leaves this system as it was. A null or empty batch returns this instance.
  /// </summary>
  public ConstraintSystem Add(params Scalar[] scalars)
  {
    if (scalars.IsNullOrEmpty()) return this;
    for (int i = 0; i < scalars.Length; i++)
    {
      if (!scalars[i].IsValid) throw new ArgumentException("Unset scalars may not be added to a constraint system.");
      for (int j = 0; j < _scalars.Length; j++)
        if (scalars[i].Id == _scalars[j].Id) throw new ArgumentException("All scalars in a constraint system must have unique Ids.");
    }
    return new ConstraintSystem(_scalars.Append(scalars), _nodes, _edges, _goals);
  }
  /// <summary>
  /// Ids are checked against the existing nodes, including Origin. The checks must pass for all
  /// nodes before the new array is built.
  /// </summary>
  public ConstraintSystem Add(params Node[] nodes)
  {
    if (nodes.IsNullOrEmpty()) return this;
    for (int i = 0; i < nodes.Length; i++)
    {
      if (!nodes[i].IsValid) throw new ArgumentException("Unset nodes may not be added to a constraint system.");
      for (int j = 0; j < _nodes.Length; j++)
        if (nodes[i].Id == _nodes[j].Id) throw new ArgumentException("All nodes in a constraint system must have unique Ids.");
    }
    return new ConstraintSystem(_scalars, _nodes.Append(nodes), _edges, _goals);
  }
  public ConstraintSystem Add(params Edge[] edges)
  {
    if (edges.IsNullOrEmpty()) return this;
    for (int i = 0; i < edges.Length; i++)
    {
      // Edges use IsUnset rather than IsValid, but the rule is the same: unset edges are rejected
      // before any Id check.
      if (edges[i].IsUnset) throw new ArgumentException("Unset edges may not be added to a constraint system.");
      for (int j = 0; j < _edges.Length; j++)
        if (edges[i].Id == _edges[j].Id) throw new ArgumentException("All edges in a constraint system must have unique Ids.");
    }
    return new ConstraintSystem(_scalars, _nodes, _edges.Append(edges), _goals);
  }
  /// <summary>
  /// Goals are compared by reference, not by Id, so two distinct goal objects that share an Id can
  /// both be added.
  /// </summary>
  public ConstraintSystem Add(params Goal[] goals)
  {
    if (goals.IsNullOrEmpty()) return this;
    for (int i = 0; i < goals.Length; i++)
    {
      if (goals[i] == null) throw new ArgumentException("Null goals may not be added to a constraint system.");
      for (int j = 0; j < _goals.Length; j++)
        if (ReferenceEquals(_goals[j],goals[i])) throw new ArgumentException("All goals in a constraint system must be unique.");
    }
    return new ConstraintSystem(_scalars, _nodes, _edges, _goals.Append(goals));
  }
  /// <summary>
  /// Removes every scalar, node, edge and goal whose Id is in the set, except the Origin node,
  /// which always survives. Edges that point at a removed Id as NodeA, NodeB or Scalar are then
  /// dropped. Each goal is also asked to drop references to removed Ids; a goal that returns null
  /// is removed.
  /// </summary>
  public ConstraintSystem Remove(params Guid[] identifiers)
  {
    if (identifiers.IsNullOrEmpty()) return this;

    var removeset = new HashSet<Guid>(identifiers);
    var scalars = _scalars.RemoveAll(s => removeset.Contains(s.Id));
    var nodes = _nodes.RemoveAll(n => removeset.Contains(n.Id) && n.Type != NodeType.Origin);
    var edges = _edges.RemoveAll(e => removeset.Contains(e.Id));
    var goals = _goals.RemoveAll(g => removeset.Contains(g.Id));

    // Get rid of edges connected to dangling nodes
    edges = edges.RemoveAll(e => removeset.Contains(e.NodeA) || removeset.Contains(e.NodeB) || removeset.Contains(e.Scalar));

    // Get rid of goal-referents on dangling objects
    for (int i = 0; i < goals.Length; i++)
    {
      // RemoveReferents returns the same instance when it has nothing to drop, so a reference
      // comparison is enough to detect a change.
      Goal updated = goals[i].RemoveReferents(removeset);
      if (!ReferenceEquals(updated, goals[i]))
      {
        // RemoveAll can return the original array when nothing matched. Writing into it would
        // alter this system, so the array is copied on the first change.
        if (ReferenceEquals(goals, _goals)) goals = goals.Duplicate();
        goals[i] = updated;
      }
    }
    goals = goals.RemoveAll(g => g == null);

    return new ConstraintSystem(scalars, nodes, edges, goals);
  }
  public ConstraintSystem ToggleNodeFixing(int index)
  {
    // Validation is explicit, so an out-of-range index throws before any copy is made.
    if (index < 0 || index >= _nodes.Length) throw new IndexOutOfRangeException();

    // A new system is returned even for an Origin node, whose type stays the same.
    var nodes = _nodes.Duplicate();
    Node n = nodes[index];
    if (nodes[index].Type == NodeType.Fixed)
      n = nodes[index].WithType(NodeType.Free);
    else if (nodes[index].Type == NodeType.Free)
      n = nodes[index].WithType(NodeType.Fixed);
    // An Origin node is neither Fixed nor Free, so it is stored back unchanged.
    nodes[index] = n;

    return new ConstraintSystem(_scalars, nodes, _edges, _goals);
  }
  public ConstraintSystem ToggleEdgeConstruction(int index)
  {
    if (index < 0 || index >= _edges.Length) throw new IndexOutOfRangeException();

    // The construction flag is flipped on a copy, so this instance keeps its own edge flags.
    var edges = _edges.Duplicate();
    if (edges[index].Construction)
      edges[index] = edges[index].WithoutConstruction();
    else
      edges[index] = edges[index].WithConstruction();

    return new ConstraintSystem(_scalars, _nodes, edges, _goals);
  }

  /// <summary>
  /// Ignores Origin.
  /// </summary>
  public ConstraintSystem ReplaceNodes(IEnumerable<Node> newNodes)
  {
    // Matches incoming nodes to existing ones by Id and skips incoming Origin nodes. Incoming
    // nodes with unknown Ids are ignored and never added. If nothing matched, or newNodes is null,
    // this instance is returned, so reference equality tells the caller whether anything changed.
    bool modified = false;
    Node[] array = _nodes;
    if (newNodes != null)
    {
      array = array.Duplicate();
      foreach (Node cc in newNodes)
      {
        if (cc.Type == NodeType.Origin) continue;
        for (int i = 0; i < array.Length; i++)
        {
          if (array[i].Id == cc.Id)
          {
            modified = true;
            array[i] = cc;
          }
        }
      }
    }
    if (!modified) return this;

    return new ConstraintSystem(_scalars, array, _edges, _goals);
  }
  /// <summary>
  /// Only the first goal with this Id that is also a GoalWithValue is replaced. A matching goal
  /// without a value is skipped, and if no goal qualifies, this instance is returned.
  /// </summary>
  public ConstraintSystem ReplaceGoalValue(Guid goalId, Value value)
  {
    for (int i = 0; i < _goals.Length; i++)
    {
      if (_goals[i].Id != goalId) continue;
      GoalWithValue goal = _goals[i] as GoalWithValue;
      if (goal == null) continue;

      Goal[] goals = _goals.Duplicate();
      goals[i] = goal.WithValue(value);
      return new ConstraintSystem(_scalars, _nodes, _edges, goals);
    }
    return this;
  }

  public int ScalarCount => _scalars.Length;
  public int NodeCount => _nodes.Length;
  public int EdgeCount => _edges.Length;
  public int GoalCount => _goals.Length;
  /// <summary>
  /// Returns the XY extent of the non-Origin node locations and the valid edge-curve bounds,
  /// ignoring Z. It returns false when nothing contributed. For example, nodes at (1,2) and (3,-1)
  /// with no edges give x0=1, x1=3, y0=-1, y1=2.
  /// </summary>
  public bool BoundingBox(out double x0, out double x1, out double y0, out double y1)
  {
    x0 = _bounds.Min.X;
    x1 = _bounds.Max.X;
    y0 = _bounds.Min.Y;
    y1 = _bounds.Max.Y;

    // Only the initial inverted box has x0 > x1. A box built from even one point is cached for
    // later calls, while an empty result stays inverted and is recomputed on each call.
    if (x0 > x1)
    {
      foreach (Node n in _nodes)
      {
        if (n.Type == NodeType.Origin) continue;
        x0 = Math.Min(x0,n.Location.X);
        x1 = Math.Max(x1,n.Location.X);
        y0 = Math.Min(y0,n.Location.Y);
        y1 = Math.Max(y1,n.Location.Y);
      }
      foreach ((Curve c,bool _) in EdgeCurves)
      {
        BoundingBox b = c.Bounds;
        if (!b.IsValid) continue;
        x0 = Math.Min(x0,b.Min.X);
        x1 = Math.Max(x1,b.Max.X);
        y0 = Math.Min(y0,b.Min.Y);
        y1 = Math.Max(y1,b.Max.Y);
      }
      _bounds = new BoundingBox(x0,y0,0,x1,y1,0);
    }
    return x1 >= x0;
  }
  
  /// <summary>
  /// These accessors use plain array indexing, so an out-of-range index throws.
  /// </summary>
  public Scalar ScalarAt(int index) => _scalars[index];
  public Node NodeAt(int index) => _nodes[index];
  public Edge EdgeAt(int index) => _edges[index];
  public Goal GoalAt(int index) => _goals[index];

  /// <summary>
  /// Linear search by Id. On a miss it returns -1 along with Scalar.Unset. FindNode and FindEdge
  /// follow the same contract.
  /// </summary>
  public int FindScalar(Guid id, out Scalar scalar)
  {
    for (int i = 0; i < _scalars.Length; i++)
    {
      if (_scalars[i].Id == id)
      {
        scalar = _scalars[i];
        return i;
      }
    }
    scalar = Scalar.Unset;
    return -1;
  }
  public int FindNode(Guid id, out Node node)
  {
    for (int i = 0; i < _nodes.Length; i++)
    {
      if (_nodes[i].Id == id)
      {
        node = _nodes[i];
        return i;
      }
    }
    node = Node.Unset;
    return -1;
  }
  public int FindEdge(Guid id, out Edge edge)
  {
    for (int i = 0; i < _edges.Length; i++)
    {
      if (_edges[i].Id == id)
      {
        edge = _edges[i];
        return i;
      }
    }
    edge = Edge.Unset;
    return -1;
  }

  /// <summary>
  /// Returns the node nearest to the location, and only one strictly within the radius; the Origin
  /// node counts as a candidate. Because the test is strict, the earlier index wins a tie. If no
  /// node is close enough, it returns -1 with Node.Unset.
  /// </summary>
  public int NodeAt(Point2d location, double radius, out Node node)
  {
    node = Node.Unset;
    int nodeIndex = -1;
    double min = double.PositiveInfinity;
    for (int i = 0; i < _nodes.Length; i++)
    {
      double dist = _nodes[i].Location.DistanceTo(location);
      if (dist < radius && dist < min)
      {
        nodeIndex = i;
        min       = dist;
        node      = _nodes[i];
      }
    }
    return nodeIndex;
  }
  /// <summary>
  /// Measures the distance to the closest point on each edge's derived curve, not to its nodes, so
  /// circles and arcs are picked along their actual shape.
  /// </summary>
  public int EdgeAt(Point2d location, double radius, out Edge edge)
  {
    edge = Edge.Unset;
    int edgeIndex = -1;
    double min = double.PositiveInfinity;
    for (int i = 0; i < _edges.Length; i++)
    {
      Curve c = EdgeCurve(_edges[i]);
      double dist = location.DistanceTo(c.ClosestPoint(location));
      if (dist < radius && dist < min)
      {
        edgeIndex = i;
        min       = dist;
        edge      = _edges[i];
      }
    }
    return edgeIndex;
  }

  public IEnumerable<Node> Nodes
  {
    // The enumerators read this instance's arrays lazily. That is fine because no method writes
    // those arrays once they are held.
    get { for (int i = 0; i < _nodes.Length; i++) yield return _nodes[i]; }
  }
  public IEnumerable<Goal> Goals
  {
    get { for (int i = 0; i < _goals.Length; i++) yield return _goals[i]; }
  }
  public IEnumerable<Edge> Edges
  {
    get { for (int i = 0; i < _edges.Length; i++) yield return _edges[i]; }
  }
  public IEnumerable<Edge> PrimaryEdges
  {
    get { for (int i = 0; i < _edges.Length; i++) if (!_edges[i].Construction) yield return _edges[i]; }
  }
  public IEnumerable<Edge> ConstructionEdges
  {
    get { for (int i = 0; i < _edges.Length; i++) if (_edges[i].Construction) yield return _edges[i]; }
  }
  /// <summary>
  /// Pairs each drawable curve with its edge's construction flag. Curves whose Type is None are
  /// left out, so the count can be lower than EdgeCount.
  /// </summary>
  public IEnumerable<(Curve,bool)> EdgeCurves
  {
    get
    {
      foreach (Edge edge in _edges)
      {
        Curve c = EdgeCurve(edge);
        if (c.Type != EdgeType.None) yield return (c,edge.Construction);
      }
    }
  }
  /// <summary>
  /// Line and Circle edges need both nodes; without them the switch breaks and the method returns
  /// null. An Arc edge also needs its scalar, and it falls back to a straight line between the node
  /// locations when something is missing or the endpoints coincide.
  /// </summary>
  public Curve EdgeCurve(Edge edge)
  {
    bool foundA = FindNode(edge.NodeA,out Node nordA) >= 0;
    bool foundB = FindNode(edge.NodeB, out Node norbB) >= 0;
    switch (edge.Type)
    {
      case EdgeType.Line:
        if (foundA && foundB) return Curve.CreateLine(nordA.Location, norbB.Location);
        break;
      case EdgeType.Circle:
        if (foundA && foundB) return Curve.CreateCircle(nordA.Location, norbB.Location);
        break;
      case EdgeType.Arc:
        bool foundArc = FindScalar(edge.Scalar, out Scalar arc) >= 0;
        if (foundA && foundB && foundArc)
        {
          // An arc through a zero-length chord has no defined shape, so coincident endpoints drop
          // to the line fallback.
          if (nordA.Location.DistanceTo(norbB.Location) > 1e-32)
            return Curve.CreateArc(nordA.Location, norbB.Location, arc.Value);
        }
        return Curve.CreateLine(nordA.Location, norbB.Location);
    }
    return null;
  }
  /// <summary>
  /// Returns NaN rather than zero for a curve of type None, so a missing length cannot pass for a
  /// real zero. EdgeRadius works the same way.
  /// </summary>
  public double EdgeLength(Edge edge)
  {
    Curve c = EdgeCurve(edge);
    if (c.Type == EdgeType.None) return double.NaN;
    return c.Length;
  }
  public double EdgeRadius(Edge edge)
  {
    Curve c = EdgeCurve(edge);
    if (c.Type == EdgeType.None) return double.NaN;
    return c.Radius;
  }

  /// <summary>
  /// Collects the undeclared names used in goal expressions, removing duplicates without regard to
  /// case; the first spelling seen is the one kept. A name first seen in a LocationGoal goes only
  /// into points, even if number goals use it later. Both lists are sorted, and the return value is
  /// their combined length.
  /// </summary>
  public int Constants(out string[] numbers, out string[] points)
  {
    HashSet<string> constantNames = new HashSet<string>();
    List<string> pointConstantNames = new List<string>();
    List<string> numberConstantNames = new List<string>();
    if (_goals != null)
    {
      foreach (Goal goal in _goals)
      {
        if (goal is GoalWithValue gwv && gwv.Value.Expression != null)
        {
          foreach (string s in gwv.Value.Expression.Undeclareds)
          {
            if (!constantNames.Add(s.ToUpperInvariant())) continue;
            if (goal is LocationGoal) pointConstantNames.Add(s);
            else numberConstantNames.Add(s);
          }
        }
      }
    }

    pointConstantNames.Sort();
    numberConstantNames.Sort();
    points  = pointConstantNames.ToArray();
    numbers = numberConstantNames.ToArray();
    return numbers.Length + points.Length;
  }

  /// <summary>
  /// Each LocationGoal on a non-Origin node moves that node to its evaluated point or coordinate
  /// and marks it Fixed. A result that is not a point leaves the node in place, with its old type,
  /// and records a zero move.
  /// </summary>
  public ConstraintSystem MoveNamedPoints(Expressions.Resolver resolver, bool dragFreePoints)
  {
    var deltas       = new List<Point2d>();
    var deltasVector = new List<Vector2d>();

    Node[] nodes = _nodes.Duplicate();
    foreach (Goal goal in _goals)
    {
      if (!(goal is LocationGoal lg)) continue;
      int i = FindNode(lg.Node, out Node node);
      if (i >= 0 && node.Type != NodeType.Origin)
      {
        Point2d  newLocation = node.Location;
        NodeType type        = node.Type;
        if (lg.Value.Type is ValueKind.Expression)
        {
          object x = lg.Value.Expression.EvaluateSafe(resolver);
          if (x is Point2d point2D)
          {
            newLocation = point2D;
            type        = NodeType.Fixed;
          }
          else if (x is Point3d point3D)
          {
            newLocation = point3D.To2d();
            type        = NodeType.Fixed;
          }
        }
        else if (lg.Value.Type is ValueKind.Coordinate)
        {
          newLocation = new Point2d((double)lg.Value.Coordinate.Item1, (double)lg.Value.Coordinate.Item2);
          type        = NodeType.Fixed;
        }
        deltas.Add(node.Location);
        deltasVector.Add(newLocation - node.Location);
        nodes[i] = node.WithLocation(newLocation).WithType(type);
      }
    }

    // Free nodes are shifted by an inverse-square weighted average of the goal moves. For example,
    // a free node 1 away from a goal moved by (2,0) and 2 away from one that did not move gets
    // weights 1 and 0.25. That gives a shift of (2,0)/1.25, which is (1.6,0).
    if (dragFreePoints && deltas.Count > 0)
    {
      for (int i = 0; i < nodes.Length; i++)
      {
        if (nodes[i].Type != NodeType.Free) continue;

        Point2d  p  = nodes[i].Location;
        Vector2d v  = Vector2d.Zero;
        double   total = 0;
        for (int j = 0; j < deltas.Count; j++)
        {
          // The clip keeps a node sitting exactly on a goal's old location from dividing by zero:
          // a quadrance of 0 becomes 1e-12, so that goal's weight dominates.
          double quad = p.QuadranceTo(deltas[j]).Clip(1e-12, 1e12);
          double influence = 1.0 / quad;
          v += influence * deltasVector[j];
          total += influence;
        }

        v /= total;
        Node     updated = nodes[i].WithLocation(p + v);
        nodes[i] = updated;
      }

    }
    return new ConstraintSystem(_scalars, nodes, _edges, _goals);
  }

  /// <summary>
  /// Pairs nodes and scalars by index, so both systems must list them in the same order. It sums
  /// the node distances and the absolute differences between scalar values; edges and goals are not
  /// compared.
  /// </summary>
  public double Deviation(ConstraintSystem other)
  {
    if (NodeCount != other.NodeCount || ScalarCount != other.ScalarCount)
      throw new ArgumentException("Meaningful deviations only exist between system with the same number of nodes and scalars.");

    double dev = 0;
    for (int i = 0; i < _nodes.Length; i++)
      dev += _nodes[i].Distance(other._nodes[i].Location);
    for (int i = 0; i < _scalars.Length; i++)
      dev += Math.Abs(_scalars[i].Value - other._scalars[i].Value);
    return dev;
  }

  /// <summary>
  /// These static debug switches are shared by all instances. DumpIndex numbers each dumped
  /// iteration so that every dump gets its own group name.
  /// </summary>
  internal static bool DumpIntermediates = false;
  internal static int DumpIndex = 0;
  /// <summary>
  /// Runs one solver step. Cancellation throws after Run, before any result is built. Each movable
  /// node that gets an update is clamped to [-100,100] on both axes, and each updated scalar value
  /// is clamped the same way. The returned deviation adds up how far everything moved: a node
  /// shifted by (3,4) plus a scalar changed by 0.5 gives 5.5.
  /// </summary>
  public ConstraintSystem Iterate(Expressions.Resolver resolver, CancellationToken token, out double deviation)
  {
    Iteration iteration = new Iteration(this, resolver, token);
    iteration.Run();
    deviation = 0;
    token.ThrowIfCancellationRequested();

    Node[] nodes = _nodes.Duplicate();
    for (int i = 0; i < _nodes.Length; i++)
    {
      Node node = _nodes[i];
      // A non-positive result from NodeLocation leaves the node untouched, and nothing is added to
      // the deviation for it.
      if (!node.CanMove || iteration.NodeLocation(i, out Point2d where, out double torque) <= 0)
        continue;

      where.X = where.X.Clip(-100,100);
      where.Y = where.Y.Clip(-100,100);
      // The torque reported by the iteration is stored on the node along with its new location.
      Node newNode = node.WithLocation(where, torque);
      deviation += node.Distance(newNode.Location);
      nodes[i] = newNode;
    }

    Scalar[] scalars = _scalars.Duplicate();
    for (int i = 0; i < _scalars.Length; i++)
    {
      Scalar scalar = _scalars[i];
      // Scalars follow the same rule as nodes: a non-positive result keeps the old value, and
      // otherwise the value is clamped and stored together with its error.
      if (iteration.ScalarValue(i, out double value, out double error) <= 0) continue;

      value = value.Clip(-100, 100);
      Scalar newScalar = scalar.WithValue(value,error);
      deviation += Math.Abs(scalar.Value - newScalar.Value);
      scalars[i] = newScalar;
    }
    ConstraintSystem result = new ConstraintSystem(scalars,nodes,_edges,_goals);

    // When dumping is on and a Rhino document is active, the result's edge curves are added to a
    // new group for this iteration. Their colour is mapped from the deviation through a
    // logarithmic gradient. Curve types other than line, circle and arc are not drawn.
    if (DumpIntermediates)
    {
      Rhino.RhinoDoc doc = Rhino.RhinoDoc.ActiveDoc;
      if (doc != null)
      {
        var atts = doc.CreateDefaultAttributes();
        atts.AddToGroup(doc.Groups.Add($"Iteration {DumpIndex++}"));
        atts.ColorSource = Rhino.DocObjects.ObjectColorSource.ColorFromObject;
        atts.ObjectColor = Types.Colour.StandardGradients.Logarithmic.ColourAt(deviation).ToGdi();
        foreach ((Curve curve, bool _) in result.EdgeCurves)
        {
          switch (curve.Type)
          {
            case EdgeType.Line:
              doc.Objects.AddLine(curve.ToLine(),atts);
              break;
            case EdgeType.Circle:
              doc.Objects.AddCircle(curve.ToCircle(),atts);
              break;
            case EdgeType.Arc:
              doc.Objects.AddArc(curve.ToArc(),atts);
              break;
          }
        }
        doc.RedrawAndReturnImmediately();
      }
    }
    return result;
  }
}
