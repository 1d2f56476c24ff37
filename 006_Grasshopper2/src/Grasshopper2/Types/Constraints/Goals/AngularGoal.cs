/*
 * Nudges pairs of lines and arcs toward a target angle between them. The constructor rejects
 * circles and sets two flip flags by comparing the NodeA and Scalar ids of both edges. The static
 * SolveAngleConstraint overloads do the geometry: the line–line form turns both lines about their
 * midpoints, and the arc forms replace each arc by the line along its start tangent, solve that,
 * then rebuild the arc through its unchanged end point. ApplyLineArc reverses flagged edges before
 * solving, undoes the reversal afterwards, and queues the resulting points on the iteration.
 */
using System;

using Rhino;
using Rhino.Geometry;

using Grasshopper2.UI;
using Grasshopper2.Extensions;
using System.Runtime.CompilerServices;
using System.Linq;

namespace Grasshopper2.Types.Constraints.Goals;

public sealed class AngularGoal : Goal
{
  public readonly double Angle;
  /// <summary>
  /// Set only in the constructor; true means that edge is reversed before solving and reversed back
  /// afterwards.
  /// </summary>
  readonly bool _flip1, _flip2;

  public AngularGoal(Edge edge1, Edge edge2, double angle) : base(new Nomen("Angular", "An angular constraint between three nodes."), EditorResources.PerpendicularIcon, new Edge[] { edge1, edge2 })
  {
    Angle = angle;

    if (edge1.Type == EdgeType.Circle) throw new ArgumentException("Circles cannot be angle constrained.");
    if (edge2.Type == EdgeType.Circle) throw new ArgumentException("Circles cannot be angle constrained.");

    // Checked in order, so the first matching id pair decides; two lines sharing no id keep both
    // flags false, while an arc sharing none is rejected.
    if (edge1.NodeA == edge2.NodeA)
    {
      _flip1 = false;
      _flip2 = false;
    }
    else if (edge1.Scalar == edge2.NodeA)
    {
      _flip1 = true;
      _flip2 = false;
    }
    else if (edge1.NodeA == edge2.Scalar)
    {
      _flip1 = false;
      _flip2 = true;
    }
    else if (edge1.Scalar == edge2.Scalar)
    {
      _flip1 = true;
      _flip2 = true;
    }
    else if (edge1.Type == EdgeType.Arc || edge2.Type == EdgeType.Arc)
    {
      throw new ArgumentException("Angle constrained arcs must always share one of their endpoints with the other edge.");
    }
  }


  public override bool Apply(IIteration iteration)
  {
    var edge1 = Edge(0);
    var edge2 = Edge(1);

    return true;
  }
  bool ApplyLineLine(IIteration iteration, Edge edge1, Edge edge2)
  {
    return false;
  }
  bool ApplyLineArc(IIteration iteration, Edge edge1, Edge edge2)
  {
    var c1 = iteration.ParentSystem.EdgeCurve(edge1);
    var c2 = iteration.ParentSystem.EdgeCurve(edge2);

    if (c1.Type == EdgeType.Line && c2.Type == EdgeType.Arc)
    {
      var line = c1.ToLine();
      var arc = c2.ToArc();
      
      if (_flip1) line.Flip();
      if (_flip2) arc.Reverse();
      if (SolveAngleConstraint(line, arc, Angle, out  line, out  arc))
      {
        if (_flip1) line.Flip();
        if (_flip2) arc.Reverse();

        int i1 = iteration.ParentSystem.FindNode(edge1.NodeA, out var _);
        int i2 = iteration.ParentSystem.FindNode(edge1.NodeB, out var _);
        int i3 = iteration.ParentSystem.FindNode(edge2.NodeA, out var _);
        int i4 = iteration.ParentSystem.FindNode(edge2.NodeB, out var n4);
        int i5 = iteration.ParentSystem.FindNode(edge2.Scalar, out var _);

        // Keeps the arc's middle node strictly inside the solved arc instead of letting it land on
        // an end point.
        var p4 = PullToArcInterior(arc, n4.Location);

        iteration.SetNode(i1, line.From.To2d());
        iteration.SetNode(i2, line.To.To2d());

        iteration.SetNode(i3, arc.StartPoint.To2d());
        iteration.SetNode(i4, p4);
        iteration.SetNode(i5, arc.EndPoint.To2d());
        return true;
      }
    }
    return false;
  }
  /// <summary>
  /// Trims 0.1% of the angle span from each end before projecting; for a domain of 0 to π, ε is
  /// about 0.00314. Arc is a struct, so the caller's arc stays as it was.
  /// </summary>
  Point2d PullToArcInterior(Arc arc, Point2d point)
  {
    double t0 = arc.AngleDomain.T0;
    double t1 = arc.AngleDomain.T1;
    double ε = 1e-3 * (t1 - t0);
    arc.AngleDomain = new Interval(t0 + ε, t1 - ε);
    return arc.ClosestPoint(point.To3d()).To2d();
  }

  #region Statics
  /// <summary>
  /// Turns each line about its own midpoint by moving its ends in opposite directions,
  /// perpendicular to the line. Example: edge1 (0,0)→(1,0), edge2 (0,0)→(0,1), angle π/4: dva =
  /// π/4, trig ≈ 1.414, both weights 0.25, so edge1 becomes (0,−0.25)→(1,0.25) and edge2
  /// (−0.25,0)→(0.25,1). The angle goes from 90° to about 36.9°, so one call is a step, not an
  /// exact solution.
  /// </summary>
  internal static bool SolveAngleConstraint(Line edge1, Line edge2, double angle, out Line fixed1, out Line fixed2)
  {
    fixed1 = edge1;
    fixed2 = edge2;

    var dir1 = edge1.Direction;
    var dir2 = edge2.Direction;

    if (dir1.IsTiny(1e-32) || dir2.IsTiny(1e-32))
      return false;

    var cax = Vector3d.CrossProduct(dir1, dir2);
    // Parallel or opposite directions give a zero cross product and return false, which also keeps
    // sum.Length below from being zero.
    if (!cax.Unitize()) return false;

    double dva = Vector3d.VectorAngle(dir1, dir2) - angle;
    double trig = 2.0 * Math.Sin(dva);

    var sum = dir1 + dir2;
    double weightDenom = sum.Length;
    double weight1 = 0.25 * dir1.Length * trig / weightDenom;
    double weight2 = 0.25 * dir2.Length * trig / weightDenom;

    var rot1 = 1.0 * (Vector3d.CrossProduct(dir1, cax) * weight1);
    var rot2 = 1.0 * (Vector3d.CrossProduct(cax, dir2) * weight2);

    fixed1 = new Line(edge1.From + rot1, edge1.To - rot1);
    fixed2 = new Line(edge2.From + rot2, edge2.To - rot2);
    return true;
  }
  /// <summary>
  /// Solves with the line along the arc's start tangent, then rebuilds the arc from the moved start
  /// point and new tangent through the original end point.
  /// </summary>
  internal static bool SolveAngleConstraint(Line edge1, Arc edge2, double angle, out Line fixed1, out Arc fixed2)
  {
    fixed1 = edge1;
    fixed2 = edge2;

    var line2 = new Line(edge2.StartPoint, edge2.StartPoint + edge2.TangentAt(edge2.AngleDomain.T0));
    if (SolveAngleConstraint(edge1, line2, angle, out fixed1, out var newLine2))
    {
      fixed2 = new Arc(newLine2.From, newLine2.Direction, edge2.EndPoint);
      return true;
    }
    return false;
  }
  internal static bool SolveAngleConstraint(Arc edge1, Line edge2, double angle, out Arc fixed1, out Line fixed2)
  {
    fixed1 = edge1;
    fixed2 = edge2;

    var line1 = new Line(edge1.StartPoint, edge1.StartPoint + edge1.TangentAt(edge1.AngleDomain.T0));
    if (SolveAngleConstraint(line1, edge2, angle, out var newLine1, out fixed2))
    {
      fixed1 = new Arc(newLine1.From, newLine1.Direction, edge1.EndPoint);
      return true;
    }
    return false;
  }
  /// <summary>
  /// Unlike the mixed overloads, the first tangent line points backward from its arc's start.
  /// </summary>
  internal static bool SolveAngleConstraint(Arc edge1, Arc edge2, double angle, out Arc fixed1, out Arc fixed2)
  {
    fixed1 = edge1;
    fixed2 = edge2;

    var line1 = new Line(edge1.StartPoint, edge1.StartPoint - edge1.TangentAt(edge1.AngleDomain.T0));
    var line2 = new Line(edge2.StartPoint, edge2.StartPoint + edge2.TangentAt(edge2.AngleDomain.T0));
    if (SolveAngleConstraint(line1, line2, angle, out var newLine1, out var newLine2))
    {
      fixed1 = new Arc(newLine1.From, newLine1.Direction, edge1.EndPoint);
      fixed2 = new Arc(newLine2.From, newLine2.Direction, edge2.EndPoint);
      return true;
    }
    return false;
  }
  /// <summary>
  /// Finds how far to turn each unit tangent so both sit angle apart, symmetric about their
  /// bisector. Example: (1,0) and (0,1) with angle π/4 give a bisector at 45°, tangentA at 22.5°
  /// and tangentB at 67.5°; tangent1 is nearer tangentA, so rotation1 is 22.5° and tangent2 is
  /// paired with tangentB. Opposite tangents have no bisector and return false.
  /// </summary>
  internal static bool SolveAngleConstraint(Vector2d tangent1, Vector2d tangent2, double angle, out double rotation1, out double rotation2)
  {
    static double Q(Vector2d a, Vector2d b)
    {
      var dx = b.X - a.X;
      var dy = b.Y - a.Y;

      return dx * dx + dy * dy;
    }

    rotation1 = 0.0;
    rotation2 = 0.0;

    if (!tangent1.Unitize()) return false;
    if (!tangent2.Unitize()) return false;

    var center = tangent1 + tangent2;
    if (!center.Unitize()) return false;

    var tangentA = center;
    var tangentB = center;
    tangentA.Rotate(-0.5 * angle);
    tangentB.Rotate(+0.5 * angle);

    double sep1 = Q(tangent1, tangentA);
    double sep2 = Q(tangent2, tangentA);

    if (sep1 < sep2)
    {
      rotation1 = Vector3d.VectorAngle(tangent1.To3d(), tangentA.To3d(), Plane.WorldXY);
      rotation2 = Vector3d.VectorAngle(tangent2.To3d(), tangentB.To3d(), Plane.WorldXY);
    }
    else
    {
      rotation1 = Vector3d.VectorAngle(tangent1.To3d(), tangentB.To3d(), Plane.WorldXY);
      rotation2 = Vector3d.VectorAngle(tangent2.To3d(), tangentA.To3d(), Plane.WorldXY);
    }

    return Math.Abs(rotation1) > 1e-12 || Math.Abs(rotation2) > 1e-12;
  }
  #endregion
}
