/*
 * Spring and SignedAngle goals, both at strength 1, whose computed moves are capped in length.
 * After the base goal computes Move, any vector longer than maxMove is rescaled to exactly maxMove
 * in the same direction, and shorter ones are kept.
 */
namespace ConstraintsUI.KangarooWrapper
{
  using KangarooSolver;
  using KangarooSolver.Goals;
  using Rhino.Geometry;
  using System.Collections.Generic;

  class LengthLimited : Spring
  {
    double maxMove = double.MaxValue;

    public LengthLimited(int s, int e, double restLength, double maxMove) : base(s, e, restLength, 1.0)
    {
      this.maxMove = maxMove;
    }

    public override void Calculate(List<Particle> p)
    {
      base.Calculate(p);

      for (int i = 0; i < Move.Length; i++)
      {
        if (Move[i].Length > maxMove)
        {
          if (Move[i].Unitize())
          {
            Move[i] *= maxMove;
          }
        }
      }
    }
  }

  class AngleLimited : SignedAngle
  {
    double maxMove = double.MaxValue;

    /// <summary>
    /// Takes the plane before the angle but passes them to SignedAngle in angle-then-plane order.
    /// </summary>
    public AngleLimited(int P0, int P1, int P2, int P3, Plane plane, double ra, double maxMove) : base(P0, P1, P2, P3, ra, plane, 1.0)
    {
      this.maxMove = maxMove;
    }

    public override void Calculate(List<Particle> p)
    {
      base.Calculate(p);

      for (int i = 0; i < Move.Length; i++)
      {
        if (Move[i].Length > maxMove)
        {
          if (Move[i].Unitize())
          {
            Move[i] *= maxMove;
          }
        }
      }
    }
  }
}
