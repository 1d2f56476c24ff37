/*
 * Goal that drives two arcs, each given as start, center and end particles, toward a set
 * difference between their radii. Calculate measures each radius as the mean of the two
 * center-to-endpoint distances and splits the gap to the target between the arcs. It then slides
 * each arc's endpoints along their rays from the center and pulls the two centers toward each
 * other until they coincide.
 */
using KangarooSolver;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace ConstraintsUI.KangarooWrapper
{
  class ArcOffset : GoalObject
  {
    /// <summary>
    /// This is the amount of distance the two arc endpoints will move away from the 
    /// arc center.
    /// </summary>
    public double TargetOffset;

    /// <summary>
    /// Both constructors lay out the six points as start, center and end of arc A, then the same
    /// for arc B, and Calculate relies on that order. This one takes positions; the other takes
    /// particle indices.
    /// </summary>
    public ArcOffset(Arc arcA, Arc arcB, double offset, double k)
    {
      PPos = new Point3d[6] { arcA.StartPoint, arcA.Center, arcA.EndPoint,
                              arcB.StartPoint, arcB.Center, arcB.EndPoint };

      Move = new Vector3d[6] { Vector3d.Zero, Vector3d.Zero, Vector3d.Zero,
                               Vector3d.Zero, Vector3d.Zero, Vector3d.Zero };

      Weighting = Enumerable.Repeat(k, 6).ToArray();

      TargetOffset = offset;
    }

    public ArcOffset(int p0, int p1, int p2, int p3, int p4, int p5, double offset, double k)
    {
      PIndex = new int[6] { p0, p1, p2, p3, p4, p5 };
      Move = new Vector3d[6] { Vector3d.Zero, Vector3d.Zero, Vector3d.Zero,
                               Vector3d.Zero, Vector3d.Zero, Vector3d.Zero };

      Weighting = Enumerable.Repeat(k, 6).ToArray();

      TargetOffset = offset;
    }

    public override void Calculate(List<Particle> p)
    {
      Point3d[] positions = GetCurrentPositions(p);

      var shapeVec = positions[4] - positions[1];

      double radiusA = (positions[1].DistanceTo(positions[0]) + positions[1].DistanceTo(positions[2])) * 0.5;
      double radiusB = (positions[4].DistanceTo(positions[3]) + positions[4].DistanceTo(positions[5])) * 0.5;

      double curOffset = radiusB - radiusA;

      // The offset is radiusB minus radiusA. Example: radii 10 and 12 with a target of 4 give diff
      // 2, so A's endpoints move 1 toward its center and B's move 1 outward, which gives radii 9
      // and 13.
      double diff = TargetOffset - curOffset;
      double moveLenA = diff * 0.5;
      double moveLenB = diff * 0.5;

      var testRadA = radiusA - (diff * 0.5);
      var testRadB = radiusB + (diff * 0.5);

      // If halving the correction would push a radius below zero, the whole correction goes to the
      // other arc.
      if (testRadA < 0.0)
      {
        moveLenA = 0.0;
        moveLenB = diff;
      }
      else if (testRadB < 0.0)
      {
        moveLenA = diff;
        moveLenB = 0.0;
      }

      var vecA = positions[0] - positions[1];
      var vecB = positions[2] - positions[1];

      // An endpoint lying on its center can't be unitized, so the goal returns no movement at all.
      if (!vecA.Unitize() || !vecB.Unitize())
      {
        Move = new Vector3d[6] { Vector3d.Zero, Vector3d.Zero, Vector3d.Zero,
                                 Vector3d.Zero, Vector3d.Zero, Vector3d.Zero };

        return;
      }

      vecA *= moveLenA;
      vecB *= moveLenA;

      var vecC = positions[3] - positions[4];
      var vecD = positions[5] - positions[4];

      if (!vecC.Unitize() || !vecD.Unitize())
      {
        Move = new Vector3d[6] { Vector3d.Zero, Vector3d.Zero, Vector3d.Zero,
                                 Vector3d.Zero, Vector3d.Zero, Vector3d.Zero };

        return;
      }

      vecC *= moveLenB;
      vecD *= moveLenB;

      Move[0] = -vecA;
      // Each center moves half the gap between the two centers, toward the other center.
      Move[1] = shapeVec * 0.5;
      Move[2] = -vecB;

      Move[3] = vecC;
      Move[4] = shapeVec * -0.5;
      Move[5] = vecD;
    }
  }
}
