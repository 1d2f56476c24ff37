/*
 * Shared base for a tangent solution found by TangentSystem. It stores the parameter on each
 * curve, the summed error, a length and a validity flag, while subclasses decide coincidence and
 * overlap trimming.
 */
using System;
using Grasshopper2.Extensions;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Rhino.Geometry;
using static System.Math;

namespace CurveComponents.Lines
{
  internal abstract class TangentCurve : IComparable<TangentCurve>
  {
    public abstract TangentCoincidence IsCoincident(TangentCurve other, double epsilon);

    public abstract TangentCurve TrimAwayOverlap(TangentSystem system);

    public TangentCurve(double a, double b, double error, double length, bool isValid)
    {
      A = a;
      B = b;
      Error = error;
      Length = length;
      IsValid = isValid;
    }

    public double A { get; }

    public double B { get; }

    public double Error { get; }

    public double Length { get; }

    public bool IsValid { get; }

    /// <summary>
    /// Orders solutions by their parameter on the first curve; an instance sorts after null.
    /// </summary>
    public int CompareTo(TangentCurve? other)
    {
      if (other is null) return 1;
      return A.CompareTo(other.A);
    }
  }
}
