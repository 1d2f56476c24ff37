using System;
using Grasshopper2.Types.Numeric;
using MathNet.Numerics.LinearAlgebra.Double;

namespace Grasshopper2.Imaging.Raycasting
{
  /// <summary>
  /// Defines an affine transformation on two-dimensional space.
  /// </summary>
  public struct Transform2D
  {
    /// <summary>Create a new transformation.</summary>
    /// <param name="dx">Motion along X axis.</param>
    /// <param name="dy">Motion along Y axis.</param>
    /// <param name="sx">Scaling along X axis.</param>
    /// <param name="sy">Scaling along Y axis.</param>
    /// <param name="ra">Rotative along X axis.</param>
    /// <param name="rb">Rotative along Y axis.</param>
    private Transform2D(double dx, double dy, double sx, double sy, double ra, double rb)
    {
      // The identity flag is fixed once here, so IsIdentity, Apply and the operators can skip all
      // arithmetic when every value equals its neutral default.
      _set = !dx.Equals(0.0) || !dy.Equals(0.0) || !sx.Equals(1.0)
             || !sy.Equals(1.0) || !ra.Equals(0.0) || !rb.Equals(0.0);
      _dx = dx;
      _dy = dy;
      _sx = sx;
      _sy = sy;
      _ra = ra;
      _rb = rb;
    }

    /// <summary>Translate the 2D plane</summary>
    /// <param name="motionX">Delta motion along X.</param>
    /// <param name="motionY">Delta motion along Y.</param>
    public static Transform2D Move(double motionX, double motionY)
    {
      // Scale factors of one and no rotation terms leave only the offset, so Apply adds motionX
      // and motionY to every point.
      return new Transform2D(motionX, motionY, 1, 1, 0, 0);
    }

    /// <summary>Scale the 2D plane</summary>
    /// <param name="factor">Scaling factor (multipler) along all axes.</param>
    public static Transform2D Scale(double factor)
    {
      return Scale(factor, factor, 0, 0);
    }

    /// <summary>Scale the 2D plane</summary>
    /// <param name="factorX">Scaling factor (multipler) along X axis.</param>
    /// <param name="factorY">Scaling factor (multipler) along Y axis.</param>
    public static Transform2D Scale(double factorX, double factorY)
    {
      return Scale(factorX, factorY, 0, 0);
    }

    /// <summary>Scale the 2D plane without moving an anchor point.</summary>
    /// <param name="factorX">Scaling factor (multipler) along X axis. Cannot be zero.</param>
    /// <param name="factorY">Scaling factor (multipler) along Y axis. Cannot be zero.</param>
    /// <param name="anchorX">X coordinate of anchor point. This point will not be moved.</param>
    /// <param name="anchorY">Y coordinate of anchor point. This point will not be moved.</param>
    public static Transform2D Scale(double factorX, double factorY, double anchorX, double anchorY)
    {
      if (anchorX.Equals(0) && anchorY.Equals(0))
        return new Transform2D(0.0, 0.0, factorX, factorY, 0, 0);
      // The offset keeps the anchor fixed: anchor 2 with factor 3 gives offset 2 - 6 = -4, and 2 *
      // 3 - 4 = 2.
      return new Transform2D(anchorX - anchorX * factorX, anchorY - anchorY * factorY, factorX, factorY, 0, 0);
    }

    /// <summary>Rotate the 2D plane around the point (0, 0);</summary>
    /// <param name="angle">Angle to rotate.</param>
    public static Transform2D Rotate(Angle angle)
    {
      return Rotate(angle, 0, 0);
    }

    /// <summary>Rotate the 2D plane around a custom point.</summary>
    /// <param name="angle">Angle to rotate.</param>
    /// <param name="anchorX">X coordinate of anchor point. This point will not be moved.</param>
    /// <param name="anchorY">Y coordinate of anchor point. This point will not be moved.</param>
    public static Transform2D Rotate(Angle angle, double anchorX, double anchorY)
    {
      //Describe the rotative behaviour
      //Rotate around (anchorX, anchorY)
      double sx = Math.Cos(angle.Radians);
      // Both scale terms take the cosine, while the rotation terms take the negated and plain
      // sine, giving the matrix [cos, -sin; sin, cos] as used by Apply.
      double sy = Math.Sin(angle.Radians);

      //If anchorX and anchorY are zero, there will be no translation.
      if (anchorX.Equals(0) && anchorY.Equals(0))
        return new Transform2D(0.0, 0.0, sx, sx, -sy, sy);

      //To rotate anything around the point (anchorX, anchorY)
      //we must first translate it so that the origin is at (anchorX, anchorY)
      var t1 = Move(-anchorX, -anchorY);

      //Then we rotate the thing around that origin.
      var t2 = new Transform2D(0, 0, sx, sx, -sy, sy);

      //And finally we translate everything back.
      var t3 = Move(anchorX, anchorY);

      //Stick them all together to make one transformation.
      return Chain(t1, t2, t3);
    }

    /// <summary>This transformation will transform the X axis to align with a different axis.</summary>
    /// <param name="xAxis">Vector to use as new X axis.</param>
    /// <param name="yAxis">Vector to use as new Y axis.</param>
    public static Transform2D Change((double, double) xAxis, (double, double) yAxis)
    {
      // The axis components map onto the scale and rotation slots, so the new X axis becomes the
      // first column (_sx, _rb) and the new Y axis the second column (_ra, _sy) of the linear
      // part.
      return new Transform2D(0, 0, xAxis.Item1, yAxis.Item2, yAxis.Item1, xAxis.Item2);
    }

    /// <summary>Chain multiple transformations together.</summary>
    /// <param name="transforms">Transformations to combine.</param>
    public static Transform2D Chain(params Transform2D[] transforms)
    {
      // A default struct has _set false and acts as identity, so an empty argument list returns
      // the identity transform.
      var result = new Transform2D();
      for (int i = 0; i < transforms.Length; i++)
        result *= transforms[i];
      return result;
    }

    /// <summary>Invert a transform.</summary>
    public static Transform2D operator -(Transform2D transform)
    {
      // The identity inverts to itself, which skips building and inverting a matrix.
      if (transform.IsIdentity)
        return transform;

      //Here is the thing we want to invert.
      double sx = transform._sx;
      double ra = transform._ra;
      double rb = transform._rb;
      double sy = transform._sy;
      double dx = transform._dx;
      double dy = transform._dy;

      //Let us place that as a matrix.
      var matrix = new DenseMatrix(3, 3, new[] { sx, rb, 0, ra, sy, 0, dx, dy, 1.0 });

      //We can then use a linear algebra algorithm to invert that matrix.
      var inverse = matrix.Inverse();

      //If it fails, then we revert to just returning the input.
      if (inverse == null)
        return new Transform2D();

      //We can then deduce what the inverse transform is.
      sx = inverse[0, 0];
      sy = inverse[1, 1];
      ra = inverse[0, 1];
      rb = inverse[1, 0];
      // Row-major translation lives in the third column of the inverse, matching how the source
      // matrix was laid out column by column.
      dx = inverse[0, 2];
      dy = inverse[1, 2];

      //Here is the result.
      return new Transform2D(dx, dy, sx, sy, ra, rb);
    }

    /// <summary>
    /// Combines two transformations into one combined tranformation.
    /// </summary>
    public static Transform2D operator *(Transform2D a, Transform2D b)
    {
      // Identity operands return the other operand unchanged, so chaining with the default value
      // costs nothing.
      if (a.IsIdentity)
        return b;
      if (b.IsIdentity)
        return a;

      // The result applies a first and then b, so Chain applies its arguments in array order.
      double sx = (a._sx * b._sx) + (a._rb * b._ra);
      double ra = (a._ra * b._sx) + (a._sy * b._ra);
      double dx = (a._dx * b._sx) + (a._dy * b._ra) + b._dx;

      double rb = (a._sx * b._rb) + (a._rb * b._sy);
      double sy = (a._ra * b._rb) + (a._sy * b._sy);
      double dy = (a._dx * b._rb) + (a._dy * b._sy) + b._dy;

      return new Transform2D(dx, dy, sx, sy, ra, rb);
    }

    /// <summary>
    /// Indicates whether this transform is empty.
    /// </summary>
    public bool IsIdentity => !_set;

    /// <summary>
    /// Transforms a point.
    /// </summary>
    /// <param name="x">X coordinate to transform.</param>
    /// <param name="y">Y coordinate to transform.</param>
    /// <param name="xPrime">X coordinate of transformed point.</param>
    /// <param name="yPrime">Y coordinate of transformed point.</param>
    public void Apply(double x, double y, out double xPrime, out double yPrime)
    {
      // An unset transform passes points through untouched and avoids six multiplications.
      if (!_set)
      {
        xPrime = x;
        yPrime = y;
      }
      else
      {
        xPrime = x * _sx + y * _ra + _dx;
        yPrime = x * _rb + y * _sy + _dy;
      }
    }

    /// <summary>Determine the cross product of two vectors. Vectors must not be zero length.</summary>
    public static double CrossProd(double x1, double y1, double x2, double y2)
    {
      // The sign is positive when the second vector lies counter-clockwise of the first; the
      // magnitude is twice the triangle area they span.
      return (x1 * y2) - (x2 * y1);
    }

    /// <summary>Determine the sign of the cross product of two vectors.</summary>
    public static int CrossSign(double x1, double y1, double x2, double y2)
    {
      var c = (x1 * y2) - (x2 * y1);
      // Rounding to twelve places then comparing against 1e-12 treats near-collinear vectors as
      // zero, so points very close to an edge count as lying on it.
      c = Math.Round(c, 12);
      if (c > 1e-12)
        return 1;
      if (c < -1e-12)
        return -1;
      return 0;
    }

    /// <summary>
    /// The identity flag is kept apart from the values because a default struct has all fields
    /// zero, which would otherwise mean a collapsing scale.
    /// </summary>
    private readonly bool _set;
    private readonly double _dx, _dy;
    private readonly double _sx, _sy;
    private readonly double _ra, _rb;
  }
}
