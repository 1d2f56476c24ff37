// Stand-in for the host SDK: Rhino.Geometry.UVInterval (a two-dimensional domain: a U and a V interval).
using System;

namespace Rhino.Geometry
{
  [Serializable]
  public struct UVInterval
  {
    public UVInterval(Interval u, Interval v)
    {
      U = u;
      V = v;
    }

    public Interval U { get; }
    public Interval V { get; }
    public double U0 => U.T0;
    public double U1 => U.T1;
    public double V0 => V.T0;
    public double V1 => V.T1;
    public bool IsValid => U.IsValid && V.IsValid;

    public override string ToString() => U + " x " + V;
  }
}
