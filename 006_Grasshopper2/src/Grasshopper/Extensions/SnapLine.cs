/*
 * Holds a vertical or horizontal snap line at Value, with a span from range0 to range1 and a
 * domain from domain0 to domain1; the base Range is the span's absolute length.
 */
using System;
using Grasshopper.Extensions;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.Geometry;

namespace Grasshopper.Extensions
{
  public sealed class SnapLine : SnapElement
  {
    public SnapLine(double value, bool isVertical, float range0, float range1, float domain0, float domain1)
      : base(Math.Abs(range1 - range0))
    {
      Value = value;
      IsVertical = isVertical;

      Range0 = range0;
      Range1 = range1;

      Domain0 = domain0;
      Domain1 = domain1;

      // Centre is the span midpoint, so range0 30 and range1 10 give Range 20 and Centre 20.
      Centre = 0.5f * range0 + 0.5f * range1;
    }

    public double Value { get; }
    public bool IsVertical { get; }
    public bool IsHorizontal => !IsVertical;

    public float Range0 { get; }
    public float Range1 { get; }
    public float Centre { get; }

    public float Domain0 { get; }
    public float Domain1 { get; }

    public bool IsLimitedDomain
    {
      get
      {
        // The domain counts as unlimited only when both ends are open: Domain0 at Single.MinValue
        // or negative infinity, and Domain1 at Single.MaxValue or positive infinity. One open end
        // alone still makes it limited.
        if (Domain0.Equals(Single.MinValue) || Single.IsNegativeInfinity(Domain0))
          if (Domain1.Equals(Single.MaxValue) || Single.IsPositiveInfinity(Domain1))
            return false;

        return true;
      }
    }

    public override bool Snap(double x, double y, out double snapX, out double snapY)
    {
      snapX = x;
      snapY = y;
      return false;
    }
  }
}
