/*
 * Holds one immutable grid cell of a Kohonen map; Move returns a copy pulled toward a target by a
 * learning rate that decays with progress, times a neighbourhood weight from grid distance to the
 * winning neuron.
 */
using System;

namespace Grasshopper2.Geometry.Clustering
{
  /// <summary>
  /// Represents a single neuron in a Kohonen-Map.
  /// </summary>
  public sealed class KohonenNeuron
  {
    public KohonenNeuron(int u, int v, PointN point)
    {
      U = u;
      V = v;
      Point = point;
    }

    public int U { get; }
    public int V { get; }
    public PointN Point { get; }

    public override string ToString()
    {
      return $"[{U},{V}] @{Point}";
    }

    private static double UvDistance(KohonenNeuron a, KohonenNeuron b)
    {
      int x = a.U - b.U;
      int y = a.V - b.V;
      return Math.Sqrt(x * x + y * y);
    }

    private static double GsDistance(KohonenNeuron a, KohonenNeuron b, double diagonal, double progress)
    {
      // The weight is 1 for the winner itself; a neuron one diagonal away gets exp(-1) ≈ 0.37 at
      // progress 0, and less as d2 grows with progress.
      var d1 = KohonenNeuron.UvDistance(a, b) / diagonal;
      var d2 = Math.Exp(Math.E * progress);
      return Math.Exp(-d1 * d2);
    }

    public KohonenNeuron Move(PointN target, KohonenNeuron anchor, double progress, double diagonal, out double error)
    {
      error = 0.0;
      var point = Point.ToArray();
      var f1 = Math.Exp(-5.43656365691809 * progress);
      var f2 = KohonenNeuron.GsDistance(this, anchor, diagonal, progress);

      for (int i = 0; i < point.Length; i++)
      {
        var delta1 = target[i] - point[i];
        var delta2 = f1 * f2 * delta1;
        point[i] += delta2;
        error += delta2;
      }
      error /= point.Length;

      return new KohonenNeuron(U, V, new PointN(point));
    }
  }
}
