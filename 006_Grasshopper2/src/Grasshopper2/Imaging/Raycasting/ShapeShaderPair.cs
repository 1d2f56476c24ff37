using System;

namespace Grasshopper2.Imaging.Raycasting
{
  /// <summary>
  /// Encapsulates a shape and shader in one item.
  /// </summary>
  public sealed class ShapeShaderPair
  {
    /// <summary>Create a new shape-shader pair.</summary>
    /// <param name="shape">Shape to use as reference geometry.</param>
    /// <param name="shader">Shader to apply to that shape.</param>
    public ShapeShaderPair(Shape shape, ColourShader shader)
    {
      // Both arguments are required, so a pair always has a shape to test against and a shader to
      // colour it; null for either throws at construction.
      Shader = shader ?? throw new ArgumentNullException(nameof(shader));
      Shape = shape ?? throw new ArgumentNullException(nameof(shape));
    }

    /// <summary>Gets the shader.</summary>
    public ColourShader Shader { get; }

    /// <summary>Gets the reference geometry.</summary>
    public Shape Shape { get; }
  }
}
