/*
 * Immutable point in pixel space plus the index of the highest object it may hit. Every method
 * returns a new Ray, and Continue lowers the index by one so sampling skips the current object.
 */
using System;

namespace Grasshopper2.Imaging.Raycasting
{
  public struct Ray
  {
    public Ray(double x, double y, int index)
    {
      X = x;
      Y = y;
      Index = index;
    }

    public double X
    {
      get;
    }

    public double Y
    {
      get;
    }

    public int Index
    {
      get;
    }

    public int PixelX => (int)Math.Floor(X);
    public int PixelY => (int)Math.Floor(Y);

    /// <summary>
    /// Truncates toward zero, so for X = -0.25 this is -0.25 while PixelX is -1.
    /// </summary>
    public double ParamX => X - (int)X;
    public double ParamY => Y - (int)Y;

    public Ray Transport(int index)
    {
      // Same line, but another shape.
      return new Ray(X, Y, index);
    }

    public Ray Continue()
    {
      return new Ray(X, Y, Index - 1);
    }

    public Ray Nudge(double du, double dv)
    {
      return new Ray(X + du, Y + dv, Index);
    }

    public Ray NudgeAndContinue(double du, double dv)
    {
      return new Ray(X + du, Y + dv, Index - 1);
    }
  }
}
