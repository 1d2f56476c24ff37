/*
 * Runs one solver pass: Run applies every goal of the parent system in parallel, and each goal
 * proposes node locations and scalar values by index through SetNode, SetScalar or TrySetEdge.
 * Proposals pile up in one accumulator per node and per scalar rather than overwriting each other,
 * and NodeLocation and ScalarValue later reduce them to an average plus an error equal to the
 * largest deviation. Failure messages from goals gather in a shared list. Indices must come from
 * the ParentSystem the iteration was built from, since the accumulator arrays are sized from its
 * counts.
 */
using System;

using Rhino;
using Rhino.Geometry;

using Grasshopper2.Expressions;
using Grasshopper2.Parallel;

using Grasshopper2.Types.Constraints.Goals;
using Grasshopper2.Extensions;

namespace Grasshopper2.Types.Constraints
{
  /// <summary>
  /// The view of a pass that goals work through; it offers lookups and ways to add proposals, but
  /// no way to read the accumulated ones.
  /// </summary>
  public interface IIteration
  {
    public ConstraintSystem ParentSystem { get; }
    public Resolver Resolver { get; }

    System.Threading.CancellationToken Token { get; }

    /// <summary>
    /// Sets an index node's final location.
    /// </summary>
    /// <param name="index"></param>
    /// <param name="location"></param>
    void SetNode(int index, Point2d location);

    /// <summary>
    /// Sets an index scalar value.
    /// </summary>
    /// <param name="index"></param>
    /// <param name="value"></param>
    void SetScalar(int index, double value);

    /// <summary>
    /// Sets the final location of a set of nodes and a scalar value consistent with an arc.
    /// </summary>
    /// <param name="edge"></param>
    /// <param name="arc"></param>
    /// <returns></returns>
    bool TrySetEdge(Edge edge, Arc arc);

    /// <summary>
    /// Sets the final location of a set of nodes consistent with a line.
    /// </summary>
    /// <param name="edge"></param>
    /// <param name="line"></param>
    /// <returns></returns>
    bool TrySetEdge(Edge edge, Line line);

    /// <summary>
    /// Sets the final location of a set of nodes consistent with a circle.
    /// </summary>
    /// <param name="edge"></param>
    /// <param name="circle"></param>
    /// <returns></returns>
    bool TrySetEdge(Edge edge, Circle circle);


    /// <summary>
    /// Finds a node in this constraint system solution.
    /// </summary>
    /// <param name="nodeId"></param>
    /// <returns></returns>
    IndexedNode? FindNode(Guid nodeId, Goal? sourceGoal = null);

    /// <summary>
    /// Finds a scalar in this constraint system solution.
    /// </summary>
    /// <param name="scalarId"></param>
    /// <returns></returns>
    IndexedScalar? FindScalar(Guid scalarId, Goal? sourceGoal = null);


    /// <summary>
    /// Records a failure message for this iteration.
    /// </summary>
    /// <param name="message"></param>
    void SetFailure(string message);
  }


  public sealed class Iteration : IIteration
  {
    readonly System.Threading.CancellationToken _token;

    /// <summary>
    /// One accumulator per node and per scalar, allocated up front so setters index directly; an
    /// index outside the system's range throws.
    /// </summary>
    readonly NodeData[] _nodeData;
    readonly ScalarData[] _scalarData;
    /// <summary>
    /// Replaced by a longer array on each failure, under a lock, because goals report failures from
    /// parallel threads.
    /// </summary>
    string[] _failures = new string[0];

    public Iteration(ConstraintSystem system, Resolver resolver, System.Threading.CancellationToken token)
    {
      _token = token;
      // A null resolver falls back to Resolver.Empty, but a null system throws.
      Resolver = resolver ?? Resolver.Empty;
      ParentSystem = system ?? throw new ArgumentNullException(nameof(system));

      _nodeData = new NodeData[system.NodeCount];
      for (int i = 0; i < _nodeData.Length; i++)
        _nodeData[i] = new NodeData();

      _scalarData = new ScalarData[system.ScalarCount];
      for (int i = 0; i < _scalarData.Length; i++)
        _scalarData[i] = new ScalarData();
    }

    public ConstraintSystem ParentSystem { get; }
    System.Threading.CancellationToken IIteration.Token => _token;
    public Resolver Resolver { get; }

    void IIteration.SetFailure(string message)
    {
      lock (_nodeData)
        _failures = _failures.Append(message);
    }
    /// <summary>
    /// No lock here; NodeData.Add serializes concurrent proposals for the same node.
    /// </summary>
    void IIteration.SetNode(int index, Point2d location)
    {
      _nodeData[index].Add(location);
    }
    void IIteration.SetScalar(int index, double value)
    {
      _scalarData[index].Add(value);
    }

    /// <summary>
    /// For arc edges, nothing is written unless all three ids are found, then start, end and bulge
    /// are queued; circle edges receive the arc's full circle; other edge types return false.
    /// </summary>
    bool IIteration.TrySetEdge(Edge edge, Arc arc)
    {
      if (edge.Type == EdgeType.Arc)
      {
        int ia = ParentSystem.FindNode(edge.NodeA, out _);
        int ib = ParentSystem.FindNode(edge.NodeB, out _);
        int ic = ParentSystem.FindScalar(edge.Scalar, out _);
        if (ia < 0 || ib < 0 || ic < 0) return false;

        Curve.ComputeBulge(arc);

        ((IIteration)this).SetNode(ia, arc.StartPoint.To2d());
        ((IIteration)this).SetNode(ib, arc.EndPoint.To2d());
        ((IIteration)this).SetScalar(ic, Curve.ComputeBulge(arc));

        return true;
      }
      if (edge.Type == EdgeType.Circle)
      {
        return ((IIteration)this).TrySetEdge(edge, new Circle(arc));
      }
      return false;
    }
    /// <summary>
    /// Line edges take the segment's two ends directly.
    /// </summary>
    bool IIteration.TrySetEdge(Edge edge, Line line)
    {
      if (edge.Type == EdgeType.Line)
      {
        int ia = ParentSystem.FindNode(edge.NodeA, out _);
        int ib = ParentSystem.FindNode(edge.NodeB, out _);
        if (ia < 0 || ib < 0) return false;

        ((IIteration)this).SetNode(ia, line.From.To2d());
        ((IIteration)this).SetNode(ib, line.To.To2d());
        return true;
      }
      if (edge.Type == EdgeType.Arc)
      {
        int ia = ParentSystem.FindNode(edge.NodeA, out _);
        int ib = ParentSystem.FindNode(edge.NodeB, out var nb);
        int ic = ParentSystem.FindNode(edge.Scalar, out _);
        if (ia < 0 || ib < 0 || ic < 0) return false;

        // Shortens a copy of the line by 0.1% of its length at each end, so NodeB's projected
        // point stays strictly between the ends.
        Line go = line;
        go.Extend(-1e-3 * go.Length, -1e-3 * go.Length);

        ((IIteration)this).SetNode(ia, line.From.To2d());
        ((IIteration)this).SetNode(ib, go.ClosestPoint(nb.Location.To3d(), true).To2d());
        ((IIteration)this).SetNode(ic, line.To.To2d());
        return true;
      }
      return false;
    }
    /// <summary>
    /// A circle edge gets the center for NodeA and NodeB's current location projected onto the
    /// circle; for an arc edge each of its three referenced points is projected onto the circle.
    /// </summary>
    bool IIteration.TrySetEdge(Edge edge, Circle circle)
    {
      if (edge.Type == EdgeType.Circle)
      {
        int ia = ParentSystem.FindNode(edge.NodeA, out _);
        int ib = ParentSystem.FindNode(edge.NodeB, out var nb);
        if (ia < 0 || ib < 0) return false;

        ((IIteration)this).SetNode(ia, circle.Center.To2d());
        ((IIteration)this).SetNode(ib, circle.ClosestPoint(nb.Location.To3d()).To2d());
        return true;
      }
      if (edge.Type == EdgeType.Arc)
      {
        int ia = ParentSystem.FindNode(edge.NodeA, out var na);
        int ib = ParentSystem.FindNode(edge.NodeB, out var nb);
        int ic = ParentSystem.FindNode(edge.Scalar, out var nc);
        if (ia < 0 || ib < 0 || ic < 0) return false;

        ((IIteration)this).SetNode(ia, circle.ClosestPoint(na.Location.To3d()).To2d());
        ((IIteration)this).SetNode(ib, circle.ClosestPoint(nb.Location.To3d()).To2d());
        ((IIteration)this).SetNode(ic, circle.ClosestPoint(nc.Location.To3d()).To2d());
        return true;
      }
      return false;
    }

    /// <summary>
    /// Each goal runs once, in parallel under the token; an exception is logged and does not stop
    /// the other goals, and Apply's return value is not used.
    /// </summary>
    internal void Run()
    {
      var system = ParentSystem;
      ParallelBudget.For(0, system.GoalCount, _token, (i) =>
      {
        try
        {
          system.GoalAt(i).Apply(this);
        }
        catch (Exception ex)
        {
          Diagnostics.Logger.Add(ex);
        }
      });
    }


    /// <summary>
    /// Returns how many proposals the node received; with none, point is Unset and error NaN.
    /// </summary>
    internal int NodeLocation(int index, out Point2d point, out double error)
    {
      var data = _nodeData[index];
      data.Final(out point, out error);
      return data.K;
    }
    /// <summary>
    /// Returns how many proposals the scalar received; with none, Final leaves value and error NaN.
    /// </summary>
    internal int ScalarValue(int index, out double value, out double error)
    {
      var data = _scalarData[index];
      data.Final(out value, out error);
      if (value.Equals(0))
      {
        _ = ParentSystem.ScalarAt(index).Value;
      }
      return data.K;
    }

    /// <summary>
    /// Returns null for an unknown id, recording a failure only when a source goal is given so the
    /// message can name it.
    /// </summary>
    public IndexedNode? FindNode(Guid nodeId, Goal? sourceGoal = null)
    {
      int i = ParentSystem.FindNode(nodeId, out var n);
      if (i < 0)
      {
        if (sourceGoal is not null)
          ((IIteration)this).SetFailure($"Node '{nodeId}' as referenced by {sourceGoal.Nomen.Name} goal '{sourceGoal.Id}' is missing.");
        return null;
      }
      return new IndexedNode(i, n);
    }

    public IndexedScalar? FindScalar(Guid scalarId, Goal? sourceGoal = null)
    {
      int i = ParentSystem.FindScalar(scalarId, out var s);
      if (i < 0)
      {
        if (sourceGoal is not null)
          ((IIteration)this).SetFailure($"Scalar '{scalarId}' as referenced by {sourceGoal.Nomen.Name} goal '{sourceGoal.Id}' is missing.");
        return null;
      }
      return new IndexedScalar(i, s);
    }


    /// <summary>
    /// Proposal buffer for one scalar; it starts with room for six values and doubles whenever it
    /// is full.
    /// </summary>
    sealed class ScalarData
    {
      public int K;
      public double[] Scalars;

      public ScalarData()
      {
        K = 0;
        Scalars = new double[6];
      }

      public bool IsEmpty => K == 0;

      /// <summary>
      /// No proposals give NaN and false; one is exact; more give the mean, with the largest
      /// deviation as error. Example: 1, 2 and 6 give value 3 and error 3.
      /// </summary>
      public bool Final(out double value, out double error)
      {
        switch (K)
        {
          case 0:
            value = double.NaN;
            error = double.NaN;
            return false;

          case 1:
            value = Scalars[0];
            error = 0.0;
            return true;

          case 2:
            value = 0.5 * Scalars[0] + 0.5 * Scalars[1];
            error = 0.5 * Math.Abs(Scalars[0] - Scalars[1]);
            return true;

          default:
            double wi = 1.0 / K;
            value = 0.0;
            for (int i = 0; i < K; i++)
              value += wi * Scalars[i];

            error = 0.0;
            for (int i = 0; i < K; i++)
              error = Math.Max(error, Math.Abs(Scalars[i] - value));

            return true;
        }
      }

      /// <summary>
      /// Locks the instance so parallel goals can add to the same scalar; Final takes no lock.
      /// </summary>
      public void Add(double v)
      {
        lock (this)
        {
          if (K >= Scalars.Length)
            Array.Resize(ref Scalars, K * 2);

          Scalars[K++] = v;
        }
      }
    }
    /// <summary>
    /// Same scheme as ScalarData for points, using distance as the deviation.
    /// </summary>
    sealed class NodeData
    {
      public int K;
      public Point2d[] Points;

      public NodeData()
      {
        K = 0;
        Points = new Point2d[6];
      }

      public bool IsEmpty => K == 0;

      /// <summary>
      /// Example: (0,0) and (2,0) average to (1,0) with error 1.
      /// </summary>
      public bool Final(out Point2d point, out double error)
      {
        switch (K)
        {
          case 0:
            point = Point2d.Unset;
            error = double.NaN;
            return false;

          case 1:
            point = Points[0];
            error = 0.0;
            return true;

          case 2:
            point = 0.5 * Points[0] + 0.5 * Points[1];
            error = 0.5 * Points[0].DistanceTo(Points[1]);
            return true;

          default:
            double wi = 1.0 / K;
            point = Point2d.Origin;
            for (int i = 0; i < K; i++)
              point += wi * Points[i];

            error = 0.0;
            for (int i = 0; i < K; i++)
              error = Math.Max(error, Points[i].DistanceTo(point));

            return true;
        }
      }

      public void Add(Point2d p)
      {
        lock (this)
        {
          if (K >= Points.Length)
            Array.Resize(ref Points, K * 2);

          Points[K++] = p;
        }
      }
    }

  }

}
