/*
 * Abstract base for shaders that compute one float per ray through ValueAt, given an object stack.
 * A plain float converts implicitly into a constant shader. The modifier methods wrap this shader
 * in a ValueShaderTransform built from a Transform2D, and the Flip helpers fold a value back into
 * a range.
 */
using Grasshopper2.Imaging.Raycasting.Shaders;
using Grasshopper2.Types.Numeric;

namespace Grasshopper2.Imaging.Raycasting
{
  /// <summary>
  /// Value shaders represent a scalar value made up of several sub values.
  /// </summary>
  public abstract class ValueShader
  {
    public abstract float ValueAt(Ray ray, IObjectStack stack);

    #region Factories
    public static implicit operator ValueShader(float value)
    {
      return new ConstantValueShader(value);
    }
    #endregion

    #region Modifiers
    protected float Flip(float value, float limit)
    {
      // With limit 1, 1.5 stays 1.5 and exceeds the limit, so it reflects to 0.5; -0.5 becomes
      // 1.5, then also 0.5.
      value %= 2f;
      if (value < 0d)
        value += 2f * limit;
      if (value > limit)
        value = (2f * limit) - value;
      return value;
    }

    protected double Flip(double value, double limit)
    {
      value %= 2d;
      if (value < 0d)
        value += 2d * limit;
      if (value > limit)
        value = (2d * limit) - value;
      return value;
    }

    /// <summary>
    /// Each modifier returns a new wrapper and leaves this shader unchanged.
    /// </summary>
    public ValueShader Translate(double dx, double dy)
    {
      return new ValueShaderTransform(this, Transform2D.Move(dx, dy));
    }
    public ValueShader Dilate(double sx, double sy)
    {
      return new ValueShaderTransform(this, Transform2D.Scale(sx, sy));
    }
    public ValueShader Rotate(Angle angle)
    {
      return new ValueShaderTransform(this, Transform2D.Rotate(angle));
    }

    public ValueShader Transform(Transform2D transform)
    {
      return new ValueShaderTransform(this, transform);
    }
    #endregion

  }
}
