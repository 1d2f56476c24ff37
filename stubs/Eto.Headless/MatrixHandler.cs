// Stand-in for a platform's matrix handler: the real affine maths (System.Numerics.Matrix3x2), each
// operation prepended as Eto and System.Drawing do by default; angles in degrees.
using System;
using System.Numerics;
using Eto.Drawing;

namespace Eto.Headless
{
  public class MatrixHandler : Matrix.IHandler
  {
    Matrix3x2 m = Matrix3x2.Identity;

    public void Create() => m = Matrix3x2.Identity;

    public void Create(float xx, float yx, float xy, float yy, float x0, float y0) => m = new Matrix3x2(xx, yx, xy, yy, x0, y0);

    public float[] Elements => new[] { m.M11, m.M12, m.M21, m.M22, m.M31, m.M32 };

    public float Xx { get => m.M11; set => m.M11 = value; }
    public float Yx { get => m.M12; set => m.M12 = value; }
    public float Xy { get => m.M21; set => m.M21 = value; }
    public float Yy { get => m.M22; set => m.M22 = value; }
    public float X0 { get => m.M31; set => m.M31 = value; }
    public float Y0 { get => m.M32; set => m.M32 = value; }

    /// <summary>
    /// No native matrix exists here, so the handler itself is returned where a platform handler
    /// would return its native matrix object.
    /// </summary>
    public object ControlObject => this;

    public void Rotate(float angle) => m = Matrix3x2.CreateRotation(Radians(angle)) * m;

    public void RotateAt(float angle, float centerX, float centerY) => m = Matrix3x2.CreateRotation(Radians(angle), new Vector2(centerX, centerY)) * m;

    public void Translate(float offsetX, float offsetY) => m = Matrix3x2.CreateTranslation(offsetX, offsetY) * m;

    public void Scale(float scaleX, float scaleY) => m = Matrix3x2.CreateScale(scaleX, scaleY) * m;

    public void ScaleAt(float scaleX, float scaleY, float centerX, float centerY) => m = Matrix3x2.CreateScale(scaleX, scaleY, new Vector2(centerX, centerY)) * m;

    public void Skew(float skewX, float skewY) => m = Matrix3x2.CreateSkew(Radians(skewX), Radians(skewY)) * m;

    public void Append(IMatrix matrix) => m = m * Of(matrix);

    public void Prepend(IMatrix matrix) => m = Of(matrix) * m;

    public void Invert() => Matrix3x2.Invert(m, out m);

    public PointF TransformPoint(Point point) => TransformPoint((PointF)point);

    public PointF TransformPoint(PointF point)
    {
      var v = Vector2.Transform(new Vector2(point.X, point.Y), m);
      return new PointF(v.X, v.Y);
    }

    public IMatrix Clone() => new MatrixHandler { m = m };

    public void Dispose()
    {
    }

    static float Radians(float degrees) => (float)(degrees * Math.PI / 180);

    static Matrix3x2 Of(IMatrix matrix) => new Matrix3x2(matrix.Xx, matrix.Yx, matrix.Xy, matrix.Yy, matrix.X0, matrix.Y0);
  }
}
