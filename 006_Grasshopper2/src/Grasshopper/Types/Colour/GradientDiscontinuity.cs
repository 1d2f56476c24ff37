using System;
using Grasshopper.Extensions;

namespace Grasshopper.Types.Colour
{
  /// <summary>
  /// Defines a single gradient discontinuity, i.e. a jump in colour or its derivative.
  /// </summary>
  public struct GradientDiscontinuity : IComparable<GradientDiscontinuity>
  {
    public GradientDiscontinuity(double parameter, int order)
    {
      Parameter = parameter;
      // Order is clipped to 0 or 1, so 5 becomes 1 and -2 becomes 0.
      Order = order.Clip(0, 1);
    }

    public double Parameter { get; }

    public int Order { get; }

    public int CompareTo(GradientDiscontinuity other)
    {
      // Sorts by parameter only; discontinuities at one parameter compare equal whatever their
      // order.
      return Parameter.CompareTo(other.Parameter);
    }
  }
}
