using System;

namespace Grasshopper.Imaging.Raycasting
{
  /// <summary>
  /// Represents a ray that is being cast. This structure is used as a memento to pass
  /// around. No validation of any kind is performed in the constructor or attached properties.
  /// </summary>
  public struct Ray
  {
    /// <summary>
    /// Index is an upper bound on shape indices; int.MaxValue means every shape may be hit.
    /// </summary>
    public Ray(double x, double y, int index)
    {
      X = x;
      Y = y;
      Index = index;
    }
    /// <summary>
    /// Gets the direction of this <see cref="Ray"/>.
    /// </summary>

    public double X { get; }
    public double Y { get; }

    /// <summary>
    /// Gets the maximum allowed index of the shape that is intersected by this ray. This value
    /// is meant to be used to either find the first shape below, or the first shape above.
    /// </summary>
    public int Index { get; }

    /// <summary>
    /// Gets the pixel X index of this <see cref="Ray"/>.
    /// </summary>
    public int PixelX => (int)Math.Floor(X);

    /// <summary>
    /// Gets the pixel Y index of this <see cref="Ray"/>.
    /// </summary>
    public int PixelY => (int)Math.Floor(Y);
    /// <summary>
    /// Truncation toward zero matches Floor only for non-negative coordinates; for negative X or Y
    /// the fraction comes out negative.
    /// </summary>
    public double ParamX => X - (int)X;
    public double ParamY => Y - (int)Y;

    /// <summary>
    /// Transport this <see cref="Ray"/> in another direction. Increase or decrease the index allowed.
    /// </summary>
    /// <param name="index"></param>
    public Ray Transport(int index)
    {
      return new Ray(X, Y, index);
    }
    /// <summary>
    /// Keep this <see cref="Ray"/>'s direction, but decrement the <see cref="Index"/> value by 1.
    /// </summary>
    public Ray Continue()
    {
      // Lowering the index by one makes the next lookup start strictly beneath the shape just hit,
      // so a shader can see what lies under it.
      return new Ray(X, Y, Index - 1);
    }
    /// <summary>
    /// Keep all properties, but nudge the direction of this <see cref="Ray"/> sufficiently
    /// to all but make it parallel to the original cast.
    /// </summary>
    /// <param name="du"></param>
    /// <param name="dv"></param>
    public Ray Nudge(double du, double dv)
    {
      // The index is kept, so the nudged ray may hit the same shape again.
      return new Ray(X + du, Y + dv, Index);
    }

    /// <summary>
    /// Nudge and continue .
    /// </summary>
    /// <param name="du"></param>
    /// <param name="dv"></param>
    public Ray NudgeAndContinue(double du, double dv)
    {
      return new Ray(X + du, Y + dv, Index - 1);
    }
  }
}
